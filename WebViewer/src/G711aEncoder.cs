/*
 * Converts 16-bit PCM samples to 8-bit G.711 A-law codes. A static constructor encodes every value
 * from -32768 to 32767 once into a 65536-entry table indexed by the sample's low 16 bits. Each
 * public overload is then a table lookup, for single samples, arrays of samples, or little-endian
 * byte pairs.
 */
namespace WebViewer
{
    public class G711aEncoder
    {
        private static byte[] pcmToALawMap = new byte[65535 + 1];
        static G711aEncoder()
        {
            for (int i = -32768; i <= 32767; ++i)
            {
                // Masking maps negative samples into the upper half of the table, so -1 lands at
                // index 65535.
                pcmToALawMap[i & 0xffff] = encode(i);
            }
        }
        public const int MAX = 32767;
        private static byte encode(int pcm)
        {
            int sign;
            int exponent;
            int mantissa;

            sign = (pcm & 0x8000) >> 8;
            if (0 != sign)
                pcm = -pcm;

            // Only -32768 goes past the range when negated, and it is clamped to 32767.
            if (pcm > G711aEncoder.MAX)
                pcm = G711aEncoder.MAX;

            exponent = 7;
            // Finds the highest set bit from bit 14 down to bit 8. The exponent is 7 for bit 14
            // and 0 when none of those bits is set. For 1000 the loop stops at bit 9 with exponent
            // 2, the mantissa is (1000 >> 5) & 15 = 15, and the code is 0x2F, which becomes 0xFA
            // after the XOR.
            for (int expMask = 0x4000; (pcm & expMask) == 0 && exponent > 0; exponent--, expMask >>= 1)
            {
            }

            mantissa = (pcm >> ((exponent == 0) ? 4 : (exponent + 3))) & 0x0f;

            byte _alaw = (byte)(sign | exponent << 4 | mantissa);
            // The XOR applies the A-law bit inversion, which also leaves the sign bit set for
            // non-negative samples.
            return (byte)(_alaw ^ 0xD5);
        }

        public static byte ALawEncode(int pcm)
        {
            // Only the low 16 bits of the int are used.
            return pcmToALawMap[pcm & 0xffff];
        }

        public static byte ALawEncode(short pcm)
        {
            return pcmToALawMap[pcm & 0xffff];
        }

        public static byte[] ALawEncode(int[] data)
        {
            int len = data.Length;
            byte[] u = new byte[len];
            for (int i = 0; i < len; i++)
            {
                u[i] = ALawEncode(data[i]);
            }
            return u;
        }

        public static byte[] ALawEncode(short[] data)
        {
            int len = data.Length;
            byte[] u = new byte[len];
            for (int i = 0; i < len; i++)
            {
                u[i] = ALawEncode(data[i]);
            }
            return u;
        }

        public static byte[] ALawEncode(byte[] data)
        {
            // Bytes are read as little-endian pairs, and an odd trailing byte is ignored.
            int sampleCount = data.Length / 2;
            byte[] result = new byte[sampleCount];
            for (int i = 0; i < sampleCount; i++)
            {
                result[i] = ALawEncode((data[2 * i + 1] << 8) | data[2 * i]);
            }
            return result;
        }

        public static void ALawEncode(byte[] data, byte[] target)
        {
            // target must hold at least data.Length / 2 bytes.
            int sampleCount = data.Length / 2;
            for (int i = 0; i < sampleCount; i++)
            {
                target[i] = ALawEncode((data[2 * i + 1] << 8) | data[2 * i]);
            }
        }
    }
}
