/*
 * Compresses 16-bit little-endian PCM into 4-bit adaptive differential codes and expands them
 * back, packing two codes per byte with the first sample in the high nibble. Each code holds a
 * sign bit and three magnitude bits that scale the current step size, and then moves Index through
 * the step table. Encode and Decode share PreviousSample and Index, so every call carries on from
 * the previous state until Reset is called. Both sides must start from the same state for the
 * decoded output to follow the encoded input.
 */
using System;

namespace Ixsavio.Sdk.Audio
{
    class Codec
    {
        /// <summary>
        /// Gives the change in Index for each code. Both halves are the same because the sign bit
        /// has no effect: magnitudes 0 to 3 shrink the step by one entry, and larger magnitudes
        /// grow it.
        /// </summary>
        private readonly short[] IndexTable = new short[] {
            -1, -1, -1, -1, 2, 4, 6, 8,
            -1, -1, -1, -1, 2, 4, 6, 8
        };

        private readonly short[] StepSizeTable = new short[] {
            7, 8, 9, 10, 11, 12, 13, 14, 16, 17,
            19, 21, 23, 25, 28, 31, 34, 37, 41, 45,
            50, 55, 60, 66, 73, 80, 88, 97, 107, 118,
            130, 143, 157, 173, 190, 209, 230, 253, 279, 307,
            337, 371, 408, 449, 494, 544, 598, 658, 724, 796,
            876, 963, 1060, 1166, 1282, 1411, 1552, 1707, 1878, 2066,
            2272, 2499, 2749, 3024, 3327, 3660, 4026, 4428, 4871, 5358,
            5894, 6484, 7132, 7845, 8630, 9493, 10442, 11487, 12635, 13899,
            15289, 16818, 18500, 20350, 22385, 24623, 27086, 29794, 32767
        };

        //previous states
        private long PreviousSample;
        /// <summary>
        /// Index is the position in StepSizeTable for the next code, and PreviousSample is the
        /// running reconstructed sample.
        /// </summary>
        private int Index;

        public Codec() {
            Reset();
        }

        public byte[] Decode(byte[] data)
        {
            // Each input byte yields two 2-byte samples, so 10 bytes in give 40 bytes out.
            byte[] pcm = new byte[data.Length * ((sizeof(short) / sizeof(byte)) * 2)];
            int ptr = 0;
            foreach (byte c in data)
            {
                Array.Copy(Decode(c), 0, pcm, (ptr * ((sizeof(short) / sizeof(byte)) * 2)), ((sizeof(short) / sizeof(byte)) * 2));
                ptr += 1;
            }
            return pcm;
        }

        public byte[] Encode(byte[] pcm)
        {
            int i;
            byte[] adpcm = new byte[pcm.Length / 4];

            /* A chunk here is two samples, processed as a unit and stored as
             * a byte.
             */
            for (i = 0; i < pcm.Length; i += 4)
            {
                // The low byte comes first, and the cast to short restores the sign; for example,
                // bytes 0xFF, 0xFF sum to 65535 and become -1.
                short[] sample = new short[] {
                            (short) ((pcm[i + 1] << 8) + pcm[i]),
                            (short) ((pcm[i + 3] << 8) + pcm[i + 2])
                        };
                adpcm[i / 4] = 0;
                for (int j = 0; j < 2; j++)
                {
                    byte ln = Encode(sample[j]);
                    // When j is 0 the code is shifted by 4, which puts the first sample in the
                    // high nibble, the order Decode reads them in.
                    adpcm[i / 4] = (byte) (adpcm[i / 4] | ln << 4 * (1 - j));
                }
            }
            return adpcm;
        }

        public void Reset()
        {
            PreviousSample = 0;
            Index = 0;
        }

        private byte Encode(short sample)
        {
            byte ln;
            long deltaP;
            int step, threshold;

            step = StepSizeTable[Index];

            deltaP = sample - PreviousSample;

            if (deltaP >= 0)
            {
                ln = 0;
            }
            else
            {
                ln = 8;
                deltaP = -deltaP;
            }

            threshold = step;

            // Successive approximation against step, step/2 and step/4 sets bits 4, 2 and 1.
            // Example with step 7, PreviousSample 0 and sample 10: 10 >= 7 sets bit 4 and leaves
            // 3, 3 >= 3 sets bit 2 and leaves 0, and 0 < 1 leaves bit 1 clear, so the code is 6.
            if (deltaP >= threshold)
            {
                ln |= 4;
                deltaP -= threshold;
            }
            threshold >>= 1;
            if (deltaP >= threshold)
            {
                ln |= 2;
                deltaP -= threshold;
            }
            threshold >>= 1;
            if (deltaP >= threshold)
            {
                ln |= 1;
            }

            // Compute ADPCM Delta value as           ln*step/4+step/8;

            long d = step >> 3;

            // The predictor is moved by the quantised delta rather than the true difference, so
            // the encoder follows its own reconstruction. In the example, d = 0 + 7 + 3 = 10, so
            // PreviousSample becomes 10 and IndexTable[6] then adds 4 to Index.
            if ((ln & 4) != 0) {

                d += step;
            }

            if ((ln & 2) != 0) {

                d += step >> 1;
            }

            if ((ln & 1) != 0) {

                d += step >> 2;
            }

            if ((ln & 8) != 0) {

                PreviousSample -= d;

            } else {

                PreviousSample += d;

            }

            // Saturate result to 16 bits

            if (PreviousSample > 32767) {

                PreviousSample = 32767;

            } else if (PreviousSample < -32768) {

                PreviousSample = -32768;

            }

            // Adjust stepsize by our index

            Index += IndexTable[ln];

            if (Index < 0) {

                Index = 0;

            } else if (Index > (StepSizeTable.Length - 1)) {

                Index = StepSizeTable.Length - 1;

            }

            return (byte)(ln & 0xf);
            
        }

        private byte[] Decode (byte ln) {
            byte[] samples = new byte[4];
            int n, d;
            byte l;
            short step;

            for (d = 0; d < 2; d++)
            {

                // When d is 0 this takes the high nibble. Bits left above it in l are ignored,
                // since only bits 8, 4, 2 and 1 are tested and the table lookup masks with 0xf.
                l = (byte)(ln >> 4 * (1 - d));

                step = StepSizeTable[Index];

                // n is step/2 plus 4, 2 or 1 times step for each magnitude bit, then divided by 4,
                // which gives about step * (magnitude + 0.5) / 4. For example, step 7 and code 6
                // give (3 + 28 + 14) >> 2 = 11.
                n = step >> 1;

                if ((l & 4) != 0)
                {
                    n += step << 2;
                }

                if ((l & 2) != 0)
                {
                    n += step << 1;
                }

                if ((l & 1) != 0)
                {
                    n += step;
                }

                n >>= 2;

                if ((l & 8) != 0)
                {
                    PreviousSample -= n;

                }
                else
                {
                    PreviousSample += n;
                }

                // Saturate result to 16 bits

                if (PreviousSample > 32767)
                {

                    PreviousSample = 32767;

                }
                else if (PreviousSample < -32768)
                {

                    PreviousSample = -32768;

                }

                // Adjust stepsize by our index

                Index += IndexTable[l & 0xf];

                if (Index < 0)
                {

                    Index = 0;

                }
                else if (Index > (StepSizeTable.Length - 1))
                {

                    Index = StepSizeTable.Length - 1;

                }

                // Sample d goes at byte offset 0 or 2, low byte first.
                int pcm_ptr = d * (sizeof(short) / sizeof(byte));

                samples[pcm_ptr + 1] = (byte)(PreviousSample >> 8);
                samples[pcm_ptr] = (byte)(PreviousSample);

            }
            return samples;
        }
    }
}
