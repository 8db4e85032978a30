using System;

namespace SELRELIA.DRAMEREL.VNPStreamer
{
    /// <summary>
    /// The 100-byte media request block, sent after the header of CMD_MEDIA_REQUEST and
    /// CMD_MEDIA_CLOSE and echoed in the reply: [0] connection pair ID, [1] mode, [2] profile ID,
    /// [4..5] event type, [8..15] start time, [16..23] end time, [96..99] media session ID (set
    /// by the device). Values are little-endian; other bytes are 0.
    /// </summary>
    public class VNPMediaRequest
    {
        const int SIZE = 100;

        byte[] _abytBlock = new byte[SIZE];

        public VNPMediaRequest(int mode, int connPairID, int profileID)
        {
            _abytBlock[0] = (byte)connPairID;
            _abytBlock[1] = (byte)mode;
            _abytBlock[2] = (byte)profileID;
        }

        /// <summary>
        /// The block that starts at offset of a received packet.
        /// </summary>
        public VNPMediaRequest(byte[] abytPacket, int offset)
        {
            Buffer.BlockCopy(abytPacket, offset, _abytBlock, 0, SIZE);
        }

        public static int GetSize()
        {
            return SIZE;
        }

        public byte[] ToByte()
        {
            return (byte[])_abytBlock.Clone();
        }

        #region Properties
        public int ConnPairID
        {
            get { return _abytBlock[0]; }
        }

        public int Mode
        {
            get { return _abytBlock[1]; }
        }

        public int ProfileID
        {
            get { return _abytBlock[2]; }
        }

        public int EventType
        {
            get { return BitConverter.ToUInt16(_abytBlock, 4); }
            set { BitConverter.GetBytes((ushort)value).CopyTo(_abytBlock, 4); }
        }

        /// <summary>
        /// 8 bytes as made by TimeToByte.
        /// </summary>
        public byte[] StartTime
        {
            get { return GetBytes(8, 8); }
            set { Buffer.BlockCopy(value, 0, _abytBlock, 8, 8); }
        }

        public byte[] EndTime
        {
            get { return GetBytes(16, 8); }
            set { Buffer.BlockCopy(value, 0, _abytBlock, 16, 8); }
        }

        public int MediaSessionID
        {
            get { return BitConverter.ToInt32(_abytBlock, 96); }
            set { BitConverter.GetBytes(value).CopyTo(_abytBlock, 96); }
        }
        #endregion

        byte[] GetBytes(int offset, int count)
        {
            byte[] abytData = new byte[count];
            Buffer.BlockCopy(_abytBlock, offset, abytData, 0, count);
            return abytData;
        }

        #region Time
        /// <summary>
        /// The 8-byte time used by requests and video headers: [0..1] year, [2] month, [3] day,
        /// [4] hour, [5] minute, [6] second, [7] 0.
        /// </summary>
        public static byte[] TimeToByte(DateTime time)
        {
            byte[] abytTime = new byte[8];
            BitConverter.GetBytes((ushort)time.Year).CopyTo(abytTime, 0);
            abytTime[2] = (byte)time.Month;
            abytTime[3] = (byte)time.Day;
            abytTime[4] = (byte)time.Hour;
            abytTime[5] = (byte)time.Minute;
            abytTime[6] = (byte)time.Second;
            return abytTime;
        }

        public static void GetTime(byte[] abytData, int offset, out int year, out int month, out int day, out int hour, out int minute, out int second)
        {
            year = BitConverter.ToUInt16(abytData, offset);
            month = abytData[offset + 2];
            day = abytData[offset + 3];
            hour = abytData[offset + 4];
            minute = abytData[offset + 5];
            second = abytData[offset + 6];
        }

        public static DateTime GetTime(byte[] abytData, int offset)
        {
            int year, month, day, hour, minute, second;
            GetTime(abytData, offset, out year, out month, out day, out hour, out minute, out second);
            return new DateTime(year, month, day, hour, minute, second);
        }
        #endregion
    }
}
