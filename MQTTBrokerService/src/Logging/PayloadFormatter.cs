using System.Buffers;
using System.Text;

namespace MQTTBrokerService.Logging;

/// <summary>
/// Utility class for formatting MQTT payload data.
/// </summary>
public static class PayloadFormatter
{
    /// <summary>
    /// Converts a ReadOnlySequence&lt;byte&gt; to a string, handling various payload types.
    /// </summary>
    public static string GetPayloadString(ReadOnlySequence<byte> sequence, int maxLength = 500)
    {
        // An empty payload is shown as a marker rather than an empty string, so it stays visible
        // in the log.
        if (sequence.IsEmpty)
            return "(empty)";

        try
        {
            // Convert to byte array for UTF8 decoding
            byte[] bytes;
            if (sequence.IsSingleSegment)
            {
                bytes = sequence.First.ToArray();
            }
            else
            {
                // Segments are copied in order into one buffer, because a character may span a
                // segment boundary.
                bytes = new byte[sequence.Length];
                int offset = 0;
                foreach (var segment in sequence)
                {
                    segment.CopyTo(bytes.AsMemory(offset));
                    offset += segment.Length;
                }
            }

            // Invalid bytes normally become replacement characters instead of throwing, so the
            // binary branches below are seldom taken.
            var text = Encoding.UTF8.GetString(bytes);
            
            // Truncate if too long for display
            if (text.Length > maxLength)
                return text.Substring(0, maxLength) + $"... ({sequence.Length} bytes total)";
            
            return text;
        }
        catch (DecoderFallbackException)
        {
            return $"(binary: {sequence.Length} bytes)";
        }
        catch (ArgumentException)
        {
            // Handle encoding issues
            return $"(binary: {sequence.Length} bytes)";
        }
        catch (Exception ex)
        {
            return $"(error reading payload: {ex.GetType().Name}, {sequence.Length} bytes)";
        }
    }
}
