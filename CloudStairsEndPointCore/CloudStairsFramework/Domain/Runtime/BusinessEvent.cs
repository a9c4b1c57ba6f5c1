/*
 * A business event is a name with text data, and the data is never null because a null array
 * becomes empty. The two interfaces are the events through which producers report business events
 * and debug text.
 */
using System;

namespace CloudStairsFramework.Domain.Runtime
{
    public class BusinessEvent
    {
        public BusinessEvent(string eventName, string[] eventData)
        {
            EventName = eventName;
            EventData = eventData ?? new string[0];
        }

        public string EventName { get; }
        public string[] EventData { get; }
    }

    public interface IDebugOutputProducer
    {
        event Action<string> OnDebugOutputProduced;
    }

    public interface IEventProducer
    {
        event Action<BusinessEvent> OnEventProduced;
    }
}
