using System;
using System.Text;

namespace SELRELIA.DRAMEREL.VNPStreamer
{
    /// <summary>
    /// The 40-byte header of every packet on the device socket, which the payload follows, and
    /// the whole pairing packet on the media, talk and upgrade sockets. Values are little-endian:
    /// [0..3] "VNPH", [4] version, [5..14] object ID, [15..16] device session ID, [20] command ID,
    /// [21] sub-command, [24..27] payload length, [36..37] connection pair ID, [38..39] response
    /// code. The other bytes are 0.
    /// </summary>
    public class VNPHeader
    {
        const int SIZE = 40;
        const int LOGIN_TEXT_SIZE = 32;
        const int VALUE_OFFSET = 10;
        static readonly byte[] MAGIC = Encoding.ASCII.GetBytes("VNPH");

        byte[] _abytHeader = new byte[SIZE];

        public VNPHeader(int version, CommandID commandID, byte[] abytObjectID, byte[] abytDeviceSessionID, int connPairID, int responseCode)
        {
            Buffer.BlockCopy(MAGIC, 0, _abytHeader, 0, MAGIC.Length);
            _abytHeader[4] = (byte)version;
            Buffer.BlockCopy(abytObjectID, 0, _abytHeader, 5, 10);
            Buffer.BlockCopy(abytDeviceSessionID, 0, _abytHeader, 15, 2);
            _abytHeader[20] = (byte)commandID;
            BitConverter.GetBytes((ushort)connPairID).CopyTo(_abytHeader, 36);
            BitConverter.GetBytes((short)responseCode).CopyTo(_abytHeader, 38);
        }

        public int SubCommand
        {
            set { _abytHeader[21] = (byte)value; }
        }

        public static int GetSize()
        {
            return SIZE;
        }

        public byte[] ToByte()
        {
            return ToByte(new byte[0]);
        }

        /// <summary>
        /// The whole packet: this header, with the payload's length, then the payload.
        /// </summary>
        public byte[] ToByte(byte[] abytPayload)
        {
            byte[] abytPacket = new byte[SIZE + abytPayload.Length];
            Buffer.BlockCopy(_abytHeader, 0, abytPacket, 0, SIZE);
            BitConverter.GetBytes(abytPayload.Length).CopyTo(abytPacket, 24);
            Buffer.BlockCopy(abytPayload, 0, abytPacket, SIZE, abytPayload.Length);
            return abytPacket;
        }

        #region Reading a packet
        public static bool CheckValid(byte[] abytData, int offset)
        {
            for (int i = 0; i < MAGIC.Length; i++)
            {
                if (abytData[offset + i] != MAGIC[i])
                {
                    return false;
                }
            }
            return GetPayloadLength(abytData, offset) >= 0;
        }

        public static int GetPayloadLength(byte[] abytData, int offset)
        {
            return BitConverter.ToInt32(abytData, offset + 24);
        }

        public static CommandID GetCommandID(byte[] abytPacket)
        {
            return (CommandID)abytPacket[20];
        }

        public static int GetSubCommand(byte[] abytPacket)
        {
            return abytPacket[21];
        }

        public static int GetDeviceSessionID(byte[] abytPacket)
        {
            return BitConverter.ToUInt16(abytPacket, 15);
        }

        public static int GetPairID(byte[] abytPacket)
        {
            return BitConverter.ToUInt16(abytPacket, 36);
        }
        #endregion

        #region Payloads without a block class of their own
        /// <summary>
        /// Login payload: user name, then password, each in 32 bytes of zero-padded UTF-8.
        /// </summary>
        public static byte[] LoginToByte(string username, string password)
        {
            byte[] abytLogin = new byte[2 * LOGIN_TEXT_SIZE];
            TextToByte(username, abytLogin, 0, LOGIN_TEXT_SIZE);
            TextToByte(password, abytLogin, LOGIN_TEXT_SIZE, LOGIN_TEXT_SIZE);
            return abytLogin;
        }

        /// <summary>
        /// Writes text as UTF-8 into a zero-padded field, cut to the field's size.
        /// </summary>
        internal static void TextToByte(string text, byte[] abytData, int offset, int size)
        {
            byte[] abytText = Encoding.UTF8.GetBytes(text ?? "");
            Buffer.BlockCopy(abytText, 0, abytData, offset, Math.Min(abytText.Length, size));
        }

        /// <summary>
        /// Field 0 (user name) or 1 (password) of a login packet.
        /// </summary>
        public static string GetLoginText(byte[] abytPacket, int field)
        {
            return Encoding.UTF8.GetString(abytPacket, SIZE + field * LOGIN_TEXT_SIZE, LOGIN_TEXT_SIZE).TrimEnd('\0');
        }

        /// <summary>
        /// Value payload of PTZ and area-zoom packets: 10 reserved bytes, then int32 values.
        /// </summary>
        public static byte[] ValuesToByte(params int[] values)
        {
            byte[] abytValues = new byte[VALUE_OFFSET + 4 * values.Length];
            for (int i = 0; i < values.Length; i++)
            {
                BitConverter.GetBytes(values[i]).CopyTo(abytValues, VALUE_OFFSET + 4 * i);
            }
            return abytValues;
        }

        public static int GetValue(byte[] abytPacket, int index)
        {
            return BitConverter.ToInt32(abytPacket, SIZE + VALUE_OFFSET + 4 * index);
        }
        #endregion
    }
}
