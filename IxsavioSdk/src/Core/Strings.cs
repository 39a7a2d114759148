/*
 * Composite-format templates filled by position; in the enter and exit templates {2} takes a
 * timestamp shown to milliseconds.
 */
namespace Ixsavio.Sdk.Core
{
    /// <summary>
    /// Log templates of the packet dispatcher.
    /// </summary>
    internal static class Strings
    {
        internal const string Log_Template_QueueDispatch_Enter = "[{0}.{1}] Enter at {2:HH:mm:ss.fff} on thread {3}.";
        /// <summary>
        /// {2} takes the count of queued packets and {3} the number drained.
        /// </summary>
        internal const string Log_Template_QueueDispatch_Dequeue = "[{0}.{1}] {2} packets queued, draining {3}.";
        internal const string Log_Template_QueueDispatch_Exit = "[{0}.{1}] Exit at {2:HH:mm:ss.fff} on thread {3}.";
    }
}
