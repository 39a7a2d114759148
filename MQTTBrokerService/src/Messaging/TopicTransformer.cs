using System.Text.RegularExpressions;

namespace MQTTBrokerService.Messaging;

/// <summary>
/// Classifies an application topic received from a local device and projects it to its cloud shape.
/// </summary>
public static class TopicTransformer
{
    // A local publish on the legacy command topic is deliberately NOT forwarded to the cloud.
    private static readonly Regex LegacyCmdTopicRegex = new("^td/device/[^/]+/cmd/", RegexOptions.Compiled);

    /// <summary>
    /// Local publishes on `remote/up/*` are forwarded to the device-scoped cloud topic,
    /// `td/device/*` topics are forwarded verbatim except legacy command topics,
    /// `broker/*` are private broker-internal pub/sub, and `local/*` are never shared with the cloud.
    /// </summary>
    public static LocalTopicAnalysis AnalyzeLocalTopic(string topic, string deviceSn)
    {
        // Null and empty topics are rejected before any prefix test.
        if (string.IsNullOrEmpty(topic))
        {
            return new LocalTopicAnalysis(false, null, "Empty topic");
        }

        // Transit channel - forwarded under the device-scoped cloud topic.
        if (topic.StartsWith("remote/up/"))
        {
            var subTopic = topic.Substring("remote/up/".Length);
            // Example: "remote/up/a/b" with serial "X1" becomes "remote/device/X1/up/a/b".
            var cloudTopic = $"remote/device/{deviceSn}/up/{subTopic}";
            return new LocalTopicAnalysis(true, cloudTopic, null);
        }

        // Broker-internal pub/sub channel: not forwarded to the cloud.
        if (topic.StartsWith("broker/"))
        {
            return new LocalTopicAnalysis(false, null, "Broker control-plane message");
        }
        
        // Local-only scope: not forwarded to the cloud.
        if (topic.StartsWith("local/"))
        {
            return new LocalTopicAnalysis(false, null, "Local-only message");
        }

        // Order matters: the remote, broker and local prefixes are checked first, so a topic
        // matching several prefixes is classified by the earliest check.
        if (topic.StartsWith("td/device/"))
        {
            // Matches any single non-empty segment after td/device/ followed by "/cmd/", for
            // example "td/device/X1/cmd/reset"; "td/device/X1/cmd" with no trailing slash is still
            // forwarded.
            if (LegacyCmdTopicRegex.IsMatch(topic))
            {
                return new LocalTopicAnalysis(false, null, "Legacy command topic (local consumption only)");
            }

            return new LocalTopicAnalysis(true, topic, null);
        }

        return new LocalTopicAnalysis(false, null, "Unknown topic domain");
    }

    /// <summary>
    /// Cloud forwards downlink on remote/device/{sn}/down/{sub}; it is mapped to remote/down/{sub}.
    /// Any other topic is returned unchanged.
    /// </summary>
    public static string TransformCloudToLocal(string cloudTopic, string deviceSn)
    {
        // The prefix includes the trailing slash, so only topics with a sub-path after "down/" are
        // remapped; the serial must match exactly.
        var cloudPrefix = $"remote/device/{deviceSn}/down/";
        if (cloudTopic.StartsWith(cloudPrefix))
        {
            var subTopic = cloudTopic.Substring(cloudPrefix.Length);
            // Example: "remote/device/X1/down/cfg" with serial "X1" becomes "remote/down/cfg".
            return $"remote/down/{subTopic}";
        }

        return cloudTopic;
    }

    /// <summary>
    /// Whether a topic differs from its original form after transformation.
    /// </summary>
    public static bool WasTransformed(string transformed, string original) =>
        !string.Equals(transformed, original, StringComparison.Ordinal);


    public record LocalTopicAnalysis(bool ShouldForward, string? CloudTopic, string? Reason);
}
