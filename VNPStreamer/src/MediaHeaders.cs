/*
 * Builds and reads the headers that open a media payload: a 16-byte video header holding codec,
 * frame size and frame time, and an 8-byte audio header holding codec and frame size. Each
 * instance fills a zeroed array once in its constructor and hands out copies through ToByte. The
 * static readers take any received header array and read the same offsets the constructors write.
 * The video frame time is written and read through VNPMediaRequest's 8-byte time format.
 */
using System;

namespace SELRELIA.DRAMEREL.VNPStreamer
{
    /// <summary>
    /// The 16-byte header at the start of a video payload: [0] codec, [4..7] frame size, [8..15]
    /// frame time (VNPMediaRequest.TimeToByte). Values are little-endian; other bytes are 0.
    /// </summary>
    public class MediaVideoHeader
    {
        const int SIZE = 16;

        /// <summary>
        /// Zero-filled on allocation, so bytes 1..3, which nothing writes, stay 0 as the layout
        /// requires.
        /// </summary>
        byte[] _abytHeader = new byte[SIZE];

        public MediaVideoHeader(CodecType codecType, int frameSize, DateTime frameTime)
        {
            _abytHeader[0] = (byte)codecType;
            // The int fills 4 bytes, so the frame size takes exactly [4..7]; the 8-byte time then
            // fills [8..15] and completes the 16 bytes.
            BitConverter.GetBytes(frameSize).CopyTo(_abytHeader, 4);
            VNPMediaRequest.TimeToByte(frameTime).CopyTo(_abytHeader, 8);
        }

        public static int GetSize()
        {
            return SIZE;
        }

        public byte[] ToByte()
        {
            // Returns a copy, so changes a caller makes to the returned bytes never reach this
            // header.
            return (byte[])_abytHeader.Clone();
        }

        public static CodecType GetCodecType(byte[] abytHeader)
        {
            // Reads byte 0 without a range check, so a byte outside CodecType casts to an unnamed
            // enum value.
            return (CodecType)abytHeader[0];
        }

        public static int GetFrameSize(byte[] abytHeader)
        {
            return BitConverter.ToInt32(abytHeader, 4);
        }

        public static void GetFrameTime(byte[] abytHeader, out int year, out int month, out int day, out int hour, out int minute, out int second)
        {
            // The year comes from the 2 bytes at [8..9], then month, day, hour, minute and second
            // from one byte each.
            VNPMediaRequest.GetTime(abytHeader, 8, out year, out month, out day, out hour, out minute, out second);
        }

        public static string ToString(byte[] abytHeader)
        {
            int year, month, day, hour, minute, second;
            GetFrameTime(abytHeader, out year, out month, out day, out hour, out minute, out second);
            // The format pads each part to a fixed width, so month 3, day 7, hour 9 print as
            // -03-07 09:.
            return string.Format("Video codec={0} size={1} time={2:0000}-{3:00}-{4:00} {5:00}:{6:00}:{7:00}",
                GetCodecType(abytHeader), GetFrameSize(abytHeader), year, month, day, hour, minute, second);
        }
    }

    /// <summary>
    /// The 8-byte header at the start of an audio payload: [0] codec, [4..7] frame size.
    /// </summary>
    public class MediaAudioHeader
    {
        const int SIZE = 8;

        byte[] _abytHeader = new byte[SIZE];

        public MediaAudioHeader(CodecType codecType, int frameSize)
        {
            _abytHeader[0] = (byte)codecType;
            BitConverter.GetBytes(frameSize).CopyTo(_abytHeader, 4);
        }

        public static int GetSize()
        {
            return SIZE;
        }

        public byte[] ToByte()
        {
            return (byte[])_abytHeader.Clone();
        }

        public static string ToString(byte[] abytHeader)
        {
            // Reads the offsets the constructor writes, so the array must hold at least 8 bytes.
            return string.Format("Audio codec={0} size={1}", (CodecType)abytHeader[0], BitConverter.ToInt32(abytHeader, 4));
        }
    }
}
