/*
 * Decodes a 32 kbit/s G.726 stream one code at a time. DecodeCode predicts each sample from the
 * last six quantized differences and the last two reconstructed samples. It turns the code into a
 * difference with StepSize and Reconstruct, then lets Update adapt the step size, the predictor
 * coefficients and the adaptation speed. All of this state lives in the instance, so codes must
 * arrive in stream order, one stream per decoder. The histories are kept in the packed
 * exponent-and-mantissa form that Float makes and FMult reads.
 */
namespace SELRELIA.DRAMEREL.VNPMedia
{
    /// <summary>
    /// ITU-T G.726 ADPCM decoder at 32 kbit/s: 4-bit codes, two to a byte with the first code in the low
    /// nibble, to 16-bit linear PCM at 8 kHz. One instance keeps the adaptive state of one stream.
    /// </summary>
    public class G726Decoder
    {
        /// <summary>
        /// Indexed by the 4-bit code. DQLNTAB is the log magnitude that Reconstruct adds to the
        /// step size, WITAB (times 32) is the scale-factor target, and FITAB feeds the speed
        /// averages.
        /// </summary>
        static readonly short[] DQLNTAB = { -2048, 4, 135, 213, 273, 323, 373, 425, 425, 373, 323, 273, 213, 135, 4, -2048 };
        static readonly short[] WITAB = { -12, 18, 41, 64, 112, 198, 355, 1122, 1122, 355, 198, 112, 64, 41, 18, -12 };
        static readonly short[] FITAB = { 0, 0, 0, 0x200, 0x200, 0x200, 0x600, 0xE00, 0xE00, 0x600, 0x200, 0x200, 0x200, 0, 0, 0 };

        /// <summary>
        /// The slow step size, with 6 fraction bits: 34816 &gt;&gt; 6 = 544, the same as the
        /// starting _yu.
        /// </summary>
        int _yl = 34816;
        short _yu = 544;
        short _dms, _dml, _ap;
        short[] _a = new short[2];
        short[] _b = new short[6];
        short[] _pk = new short[2];
        /// <summary>
        /// In Float form 32 (exponent 0, mantissa 32) stands for zero, and -992 (32 - 0x400) stands
        /// for negative zero.
        /// </summary>
        short[] _dq = { 32, 32, 32, 32, 32, 32 };
        short[] _sr = { 32, 32 };
        bool _td;

        /// <summary>Decodes a frame: each input byte gives two samples, written little-endian.</summary>
        public byte[] Decode(byte[] abytData, int offset, int count)
        {
            // Four output bytes per input byte, so 160 input bytes give 320 samples in 640 bytes;
            // offset + count must lie within the array.
            byte[] pcm = new byte[count * 4];
            for (int i = 0; i < count; i++)
            {
                short low = DecodeCode(abytData[offset + i] & 0x0F);
                short high = DecodeCode(abytData[offset + i] >> 4);
                pcm[i * 4] = (byte)low;
                pcm[i * 4 + 1] = (byte)(low >> 8);
                pcm[i * 4 + 2] = (byte)high;
                pcm[i * 4 + 3] = (byte)(high >> 8);
            }
            return pcm;
        }

        short DecodeCode(int code)
        {
            int sezi = 0;
            for (int i = 0; i < 6; i++)
            {
                sezi += FMult(_b[i] >> 2, _dq[i]);
            }
            int sez = sezi >> 1;
            int se = (sezi + FMult(_a[1] >> 2, _sr[1]) + FMult(_a[0] >> 2, _sr[0])) >> 1;
            int y = StepSize();
            int dq = Reconstruct((code & 0x08) != 0, DQLNTAB[code], y);
            // A negative dq is its magnitude minus 0x8000, so the mask recovers the magnitude to
            // subtract.
            int sr = (dq < 0) ? se - (dq & 0x3FFF) : se + dq;
            Update(y, WITAB[code] << 5, FITAB[code], dq, sr, sr - se + sez);
            return (short)(sr << 2);
        }

        /// <summary>
        /// The bit length of val, capped at 15: Quan(0) = 0, Quan(1) = 1, Quan(5) = 3.
        /// </summary>
        static int Quan(int val)
        {
            int i = 0;
            while (i < 15 && val >= (1 << i)) i++;
            return i;
        }

        /// <summary>
        /// Normalises the coefficient to an exponent and a 6-bit mantissa, multiplies the mantissas
        /// with rounding (+0x30), and takes the sign from both inputs.
        /// </summary>
        static int FMult(int an, int srn)
        {
            int anmag = (an > 0) ? an : ((-an) & 0x1FFF);
            int anexp = Quan(anmag) - 6;
            int anmant = (anmag == 0) ? 32 : (anexp >= 0) ? anmag >> anexp : anmag << -anexp;
            int wanexp = anexp + ((srn >> 6) & 0xF) - 13;
            int wanmant = (anmant * (srn & 0x3F) + 0x30) >> 4;
            int retval = (wanexp >= 0) ? ((wanmant << wanexp) & 0x7FFF) : (wanmant >> -wanexp);
            return ((an ^ srn) < 0) ? -retval : retval;
        }

        int StepSize()
        {
            if (_ap >= 256) return _yu;
            int y = _yl >> 6;
            int dif = _yu - y;
            int al = _ap >> 2;
            if (dif > 0) y += (dif * al) >> 6;
            else if (dif < 0) y += (dif * al + 0x3F) >> 6;
            return y;
        }

        /// <summary>
        /// At the first y of 544, code 1 gives dql = 4 + 136 = 140, dex = 1, dqt = 140, dq = 17920
        /// &gt;&gt; 13 = 2; codes 0 and 15 fall below zero and give magnitude 0.
        /// </summary>
        static int Reconstruct(bool sign, int dqln, int y)
        {
            int dql = dqln + (y >> 2);
            if (dql < 0) return sign ? -0x8000 : 0;
            int dex = (dql >> 7) & 15;
            int dqt = 128 + (dql & 127);
            int dq = (dqt << 7) >> (14 - dex);
            return sign ? dq - 0x8000 : dq;
        }

        /// <summary>
        /// mag 1 gives 64 + 32 = 96; the largest value is below 0x400, so subtracting 0x400 makes
        /// negatives negative, which FMult reads as the sign.
        /// </summary>
        static short Float(int mag, bool negative)
        {
            int exp = Quan(mag);
            return (short)((exp << 6) + ((mag << 6) >> exp) - (negative ? 0x400 : 0));
        }

        void Update(int y, int wi, int fi, int dq, int sr, int dqsez)
        {
            int pk0 = (dqsez < 0) ? 1 : 0;
            int mag = dq & 0x7FFF;

            // transition detector
            int ylint = _yl >> 15;
            int ylfrac = (_yl >> 10) & 0x1F;
            int thr1 = (32 + ylfrac) << ylint;
            int thr2 = (ylint > 9) ? 31 << 10 : thr1;
            int dqthr = (thr2 + (thr2 >> 1)) >> 1;
            // Only a sample flagged as a tone last time can start a transition, and only with a
            // difference above three quarters of the threshold set by _yl.
            bool tr = _td && mag > dqthr;

            // quantizer scale factor adaptation
            int yu = y + ((wi - y) >> 5);
            _yu = (short)(yu < 544 ? 544 : yu > 5120 ? 5120 : yu);
            // Moves 1/64 of the way toward 64 times the new _yu, so _yu must be updated first.
            _yl += _yu + ((-_yl) >> 6);

            int a2p = 0;
            if (tr)
            {
                _a[0] = _a[1] = 0;
                for (int i = 0; i < 6; i++) _b[i] = 0;
            }
            else
            {
                int pks1 = pk0 ^ _pk[0];
                a2p = _a[1] - (_a[1] >> 7);
                if (dqsez != 0)
                {
                    int fa1 = (pks1 != 0) ? _a[0] : -_a[0];
                    if (fa1 < -8191) a2p -= 0x100;
                    else if (fa1 > 8191) a2p += 0xFF;
                    else a2p += fa1 >> 5;

                    if ((pk0 ^ _pk[1]) != 0)
                    {
                        if (a2p <= -12160) a2p = -12288;
                        else if (a2p >= 12416) a2p = 12288;
                        else a2p -= 0x80;
                    }
                    else if (a2p <= -12416) a2p = -12288;
                    else if (a2p >= 12160) a2p = 12288;
                    else a2p += 0x80;
                }
                _a[1] = (short)a2p;

                int a1 = _a[0] - (_a[0] >> 8);
                if (dqsez != 0) a1 += (pks1 == 0) ? 192 : -192;
                int a1ul = 15360 - a2p;
                _a[0] = (short)(a1 < -a1ul ? -a1ul : a1 > a1ul ? a1ul : a1);

                for (int i = 0; i < 6; i++)
                {
                    int b = _b[i] - (_b[i] >> 8);
                    if (mag != 0) b += ((dq ^ _dq[i]) >= 0) ? 128 : -128;
                    _b[i] = (short)b;
                }
            }

            // The histories shift only after the coefficient updates, which compare dq with the
            // older values.
            for (int i = 5; i > 0; i--) _dq[i] = _dq[i - 1];
            _dq[0] = (mag == 0) ? (short)(dq >= 0 ? 0x20 : -992) : Float(mag, dq < 0);

            _sr[1] = _sr[0];
            if (sr == 0) _sr[0] = 0x20;
            else if (sr > 0) _sr[0] = Float(sr, false);
            else if (sr > -32768) _sr[0] = Float(-sr, true);
            else _sr[0] = -992;

            _pk[1] = _pk[0];
            _pk[0] = (short)pk0;

            // tone detector and adaptation speed control
            _td = !tr && a2p < -11776;
            _dms += (short)((fi - _dms) >> 5);
            _dml += (short)(((fi << 2) - _dml) >> 7);
            // _ap moves toward 0x200 when fast adaptation is needed and decays otherwise; at 256
            // or above, StepSize uses _yu alone.
            if (tr) _ap = 256;
            else if (y < 1536 || _td || System.Math.Abs((_dms << 2) - _dml) >= (_dml >> 3)) _ap += (short)((0x200 - _ap) >> 4);
            else _ap += (short)((-_ap) >> 4);
        }
    }
}
