// Stand-in: the stethoscope's 4-bit ADPCM encoder, the counterpart of the SDK's decoder. It tracks
// the value the decoder rebuilds, so the two stay in step.
namespace SimulatedBluetooth;

/// <summary>
/// Encodes 16-bit samples as 4-bit codes of sign and step multiples. Each code's difference moves
/// the predicted value the decoder rebuilds, and IndexTable moves the step-size index. Both carry
/// over between Encode calls until Reset.
/// </summary>
internal sealed class AdpcmEncoder
{
    private static readonly int[] IndexTable = { -1, -1, -1, -1, 2, 4, 6, 8, -1, -1, -1, -1, 2, 4, 6, 8 };

    private static readonly int[] StepSizeTable =
    {
        7, 8, 9, 10, 11, 12, 13, 14, 16, 17, 19, 21, 23, 25, 28, 31, 34, 37, 41, 45,
        50, 55, 60, 66, 73, 80, 88, 97, 107, 118, 130, 143, 157, 173, 190, 209, 230, 253, 279, 307,
        337, 371, 408, 449, 494, 544, 598, 658, 724, 796, 876, 963, 1060, 1166, 1282, 1411, 1552, 1707, 1878, 2066,
        2272, 2499, 2749, 3024, 3327, 3660, 4026, 4428, 4871, 5358, 5894, 6484, 7132, 7845, 8630, 9493, 10442, 11487, 12635, 13899,
        15289, 16818, 18500, 20350, 22385, 24623, 27086, 29794, 32767,
    };

    private int m_predicted;
    private int m_index;

    public void Reset()
    {
        m_predicted = 0;
        m_index = 0;
    }

    /// <summary>
    /// Packs two samples a byte, the first in the high nibble.
    /// </summary>
    public byte[] Encode(short[] samples)
    {
        byte[] adpcm = new byte[samples.Length / 2];
        for (int i = 0; i < adpcm.Length; i++)
        {
            adpcm[i] = (byte)((EncodeSample(samples[2 * i]) << 4) | EncodeSample(samples[2 * i + 1]));
        }
        return adpcm;
    }

    private int EncodeSample(short sample)
    {
        int step = StepSizeTable[m_index];
        int delta = sample - m_predicted;
        int code = 0;
        if (delta < 0)
        {
            code = 8;
            delta = -delta;
        }
        if (delta >= step)
        {
            code |= 4;
            delta -= step;
        }
        if (delta >= step >> 1)
        {
            code |= 2;
            delta -= step >> 1;
        }
        if (delta >= step >> 2)
        {
            code |= 1;
        }

        // The difference the decoder adds for this code.
        int difference = step >> 1;
        if ((code & 4) != 0)
        {
            difference += step << 2;
        }
        if ((code & 2) != 0)
        {
            difference += step << 1;
        }
        if ((code & 1) != 0)
        {
            difference += step;
        }
        difference >>= 2;

        m_predicted = Math.Clamp((code & 8) != 0 ? m_predicted - difference : m_predicted + difference, short.MinValue, short.MaxValue);
        m_index = Math.Clamp(m_index + IndexTable[code], 0, StepSizeTable.Length - 1);
        return code;
    }
}
