using System;
using System.Text;

namespace SELRELIA.DRAMEREL.VNPStreamer
{
    /// <summary>
    /// The 27-byte preset block of CMD_PRESET: [10] preset index, [11..26] name in zero-padded
    /// UTF-8; bytes 0-9 are 0. The GETLIST reply holds 11 bytes ([10] presets in use), then one
    /// unit for each of the 20 presets.
    /// </summary>
    public class VNPPresetUnit
    {
        const int SIZE = 27;
        const int NAME_SIZE = 16;
        public const int LIST_COUNT = 20;

        byte[] _abytBlock = new byte[SIZE];

        public VNPPresetUnit(int presetIndex, string presetName)
        {
            _abytBlock[10] = (byte)presetIndex;
            VNPHeader.TextToByte(presetName, _abytBlock, 11, NAME_SIZE);
        }

        public static int GetSize()
        {
            return SIZE;
        }

        public byte[] ToByte()
        {
            return (byte[])_abytBlock.Clone();
        }

        public static int GetIndex(byte[] abytPacket, int offset)
        {
            return abytPacket[offset + 10];
        }

        public static string GetName(byte[] abytPacket, int offset)
        {
            return Encoding.UTF8.GetString(abytPacket, offset + 11, NAME_SIZE).TrimEnd('\0');
        }

        /// <summary>
        /// GETLIST payload; presetNames[i] (null when unused) is the name of preset i + 1.
        /// </summary>
        public static byte[] ListToByte(string[] presetNames)
        {
            byte[] abytList = new byte[11 + LIST_COUNT * SIZE];
            for (int i = 0; i < LIST_COUNT; i++)
            {
                if (presetNames[i] != null)
                {
                    abytList[10]++;
                }
                new VNPPresetUnit(i + 1, presetNames[i]).ToByte().CopyTo(abytList, 11 + i * SIZE);
            }
            return abytList;
        }
    }
}
