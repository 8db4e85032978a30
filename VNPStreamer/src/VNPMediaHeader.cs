using System;
using System.Text;

namespace SELRELIA.DRAMEREL.VNPStreamer
{
    /// <summary>
    /// The 16-byte header of every packet on a media, talk or upgrade socket, which the payload
    /// follows. Values are little-endian: [0..3] "VNPM", [4..7] media session ID, [8] media type,
    /// [9] flags (FIRST_PACKET, LAST_PACKET: the pieces of a video frame split over several
    /// packets), [12..15] payload length. The other bytes are 0.
    /// </summary>
    public class VNPMediaHeader
    {
        public const int FIRST_PACKET = 1;
        public const int LAST_PACKET = 2;

        const int SIZE = 16;
        static readonly byte[] MAGIC = Encoding.ASCII.GetBytes("VNPM");

        byte[] _abytHeader = new byte[SIZE];

        public VNPMediaHeader(int mediaSessionID, int mediaType, int flags, int payloadLength)
        {
            Buffer.BlockCopy(MAGIC, 0, _abytHeader, 0, MAGIC.Length);
            BitConverter.GetBytes(mediaSessionID).CopyTo(_abytHeader, 4);
            _abytHeader[8] = (byte)mediaType;
            _abytHeader[9] = (byte)flags;
            BitConverter.GetBytes(payloadLength).CopyTo(_abytHeader, 12);
        }

        public static int GetSize()
        {
            return SIZE;
        }

        public byte[] ToByte()
        {
            return (byte[])_abytHeader.Clone();
        }

        /// <summary>
        /// True when the bytes at offset start a packet of the given media session.
        /// </summary>
        public static bool CheckValid(byte[] abytData, int offset, int mediaSessionID)
        {
            for (int i = 0; i < MAGIC.Length; i++)
            {
                if (abytData[offset + i] != MAGIC[i])
                {
                    return false;
                }
            }
            return BitConverter.ToInt32(abytData, offset + 4) == mediaSessionID;
        }

        public static int GetPayloadLength(byte[] abytData, int offset)
        {
            return BitConverter.ToInt32(abytData, offset + 12);
        }

        public static MediaType GetMediaType(byte[] abytData, int offset)
        {
            return (MediaType)abytData[offset + 8];
        }

        public static bool IsFirstPacket(byte[] abytData, int offset)
        {
            return (abytData[offset + 9] & FIRST_PACKET) != 0;
        }

        public static bool IsLastPacket(byte[] abytData, int offset)
        {
            return (abytData[offset + 9] & LAST_PACKET) != 0;
        }
    }
}
