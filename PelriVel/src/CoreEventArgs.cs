/*
 * Immutable holder for a core event: its type, a message and an analytic report, all set once in
 * the constructor.
 */
namespace PelriVel
{
    public class CoreEventArgs
    {
        public CoreEventType EventType { get; }

        public CoreMessage Message { get; }

        public CoreAnalyticReport Report { get; }

        public CoreEventArgs(CoreEventType eventType, CoreMessage message, CoreAnalyticReport report)
        {
            EventType = eventType;
            Message = message;
            Report = report;
        }
    }
}
