/*
 * Builds the callbacks for one task run. Debug text and business events each become a Message
 * addressed to the requester's reply address, passed to the given raise delegate.
 */
using CloudStairsEndPointCore.Domain;
using CloudStairsEndPointCore.Domain.Messeging;
using System;
using System.Xml.XPath;

namespace TelviVio.Domain.TaskRuntime
{
    class TaskCallbacksFactory
    {
        public TaskRunCallbacks CreateCallbacks(Action<Message> raiseOnMessageProduced, string replyTo)
        {
            return new TaskRunCallbacks(
                onDebugOutputCallback: (text) =>
                {
                    // Debug text becomes the payload unchanged, one message per callback
                    // invocation.
                    var msg = new Message()
                    {
                        To = replyTo,
                        ReplyTo = "",
                        PayloadType = "TaskDebugOutput",
                        PayloadData = text
                    };

                    raiseOnMessageProduced(msg);
                },
                onEventCallback: (businessEvent) =>
                {
                    // The event is rewrapped so it serializes as TaskEvent XML, the format the
                    // BusinessEventData XML constructor parses.
                    var eventData = new BusinessEventData(businessEvent.EventName, businessEvent.EventData);

                    var msg = new Message()
                    {
                        To = replyTo,
                        ReplyTo = "",
                        PayloadType = "TaskEvent",
                        PayloadData = eventData.ToXmlString(),
                        From = ""
                    };

                    raiseOnMessageProduced(msg);
                });
        }
    }
}
