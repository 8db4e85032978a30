using System;

namespace SELRELIA.DRAMEREL.VNPStreamer
{
    /// <summary>
    /// The 10-byte block of CMD_PTZ_MOVE: [0..1] message ID, [2..5] message, [6..9] second
    /// message. A temperature reply holds the current and the base temperature; a DOWNLOAD_ACK
    /// the bytes received; FWUPGRADE_UPDATING_ISP a percentage.
    /// </summary>
    public class VNPProprietaryMsg
    {
        const int SIZE = 10;

        byte[] _abytBlock = new byte[SIZE];

        public VNPProprietaryMsg(UpgradeMessage messageID, int message, int message2)
        {
            BitConverter.GetBytes((ushort)messageID).CopyTo(_abytBlock, 0);
            BitConverter.GetBytes(message).CopyTo(_abytBlock, 2);
            BitConverter.GetBytes(message2).CopyTo(_abytBlock, 6);
        }

        public static int GetSize()
        {
            return SIZE;
        }

        public byte[] ToByte()
        {
            return (byte[])_abytBlock.Clone();
        }

        public static UpgradeMessage GetMessageID(byte[] abytBlock)
        {
            return (UpgradeMessage)BitConverter.ToUInt16(abytBlock, 0);
        }

        public static FirmwareType GetMessage(byte[] abytBlock)
        {
            return (FirmwareType)BitConverter.ToInt32(abytBlock, 2);
        }

        public static FirmwareType GetMessage2(byte[] abytBlock)
        {
            return (FirmwareType)BitConverter.ToInt32(abytBlock, 6);
        }
    }
}
