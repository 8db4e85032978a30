using System;

namespace SELRELIA.DRAMEREL.VNPStreamer
{
    /// <summary>
    /// First block of a firmware upload, after the VNPMediaHeader: [0..3] length of what follows.
    /// </summary>
    public class VNPFirmwareUploadHeader
    {
        const int SIZE = 4;

        int _length;

        public VNPFirmwareUploadHeader(int length)
        {
            _length = length;
        }

        public static int GetSize()
        {
            return SIZE;
        }

        public byte[] ToByte()
        {
            return BitConverter.GetBytes(_length);
        }
    }

    /// <summary>
    /// Second block of a firmware upload, before the file bytes: [0..3] file length.
    /// </summary>
    public class VNPFileDataHeader
    {
        const int SIZE = 4;

        int _fileLength;

        public VNPFileDataHeader(int fileLength)
        {
            _fileLength = fileLength;
        }

        public static int GetSize()
        {
            return SIZE;
        }

        public byte[] ToByte()
        {
            return BitConverter.GetBytes(_fileLength);
        }

        public static int GetFileLength(byte[] abytBlock)
        {
            return BitConverter.ToInt32(abytBlock, 0);
        }
    }
}
