/*
 * Packs a device event's type and alarm port into the 6-byte block of CMD_DEVICE_EVENT, and reads
 * both back from a received block at the same offsets; ToByte hands out a copy.
 */
using System;

namespace SELRELIA.DRAMEREL.VNPStreamer
{
    /// <summary>
    /// The 6-byte block of CMD_DEVICE_EVENT: [0..1] event type, [2..5] alarm port.
    /// </summary>
    public class VNPDeviceEvent
    {
        const int SIZE = 6;

        byte[] _abytBlock = new byte[SIZE];

        public VNPDeviceEvent(EventType eventType, int alarmPort)
        {
            // The type is cut to 16 bits, so a value above 65535 wraps; the port then fills bytes
            // 2..5.
            BitConverter.GetBytes((ushort)eventType).CopyTo(_abytBlock, 0);
            BitConverter.GetBytes(alarmPort).CopyTo(_abytBlock, 2);
        }

        public static int GetSize()
        {
            return SIZE;
        }

        public byte[] ToByte()
        {
            return (byte[])_abytBlock.Clone();
        }

        public static ushort GetEventType(byte[] abytBlock)
        {
            return BitConverter.ToUInt16(abytBlock, 0);
        }

        public static int GetAlarmPort(byte[] abytBlock)
        {
            return BitConverter.ToInt32(abytBlock, 2);
        }
    }
}
