/*
 * Builds and reads the 16-byte search-control block: the constructor packs the command, session ID
 * and time into a fixed buffer, ToByte hands out a copy, and the static getters read the same
 * fields back from a packet at an offset.
 */
using System;

namespace SELRELIA.DRAMEREL.VNPStreamer
{
    /// <summary>
    /// The 16-byte block of CMD_SEARCH_CONTROL, echoed in the reply: [0] SearchControlCommandID,
    /// [4..7] media session ID, [8..15] time (VNPMediaRequest.TimeToByte) to play from.
    /// </summary>
    public class VNPSearchControl
    {
        const int SIZE = 16;

        byte[] _abytBlock = new byte[SIZE];

        public VNPSearchControl(SearchControlCommandID commandID, int mediaSessionID, byte[] abytTime)
        {
            // Bytes 1-3 stay zero.
            _abytBlock[0] = (byte)commandID;
            BitConverter.GetBytes(mediaSessionID).CopyTo(_abytBlock, 4);
            // abytTime needs at least 8 bytes, or BlockCopy throws; only the first 8 are used.
            Buffer.BlockCopy(abytTime, 0, _abytBlock, 8, 8);
        }

        public static int GetSize()
        {
            return SIZE;
        }

        public byte[] ToByte()
        {
            // A copy, so callers cannot change the block.
            return (byte[])_abytBlock.Clone();
        }

        public static SearchControlCommandID GetCommandID(byte[] abytPacket, int offset)
        {
            return (SearchControlCommandID)abytPacket[offset];
        }

        public static int GetMediaSessionID(byte[] abytPacket, int offset)
        {
            return BitConverter.ToInt32(abytPacket, offset + 4);
        }

        public static DateTime GetTime(byte[] abytPacket, int offset)
        {
            return VNPMediaRequest.GetTime(abytPacket, offset + 8);
        }
    }
}
