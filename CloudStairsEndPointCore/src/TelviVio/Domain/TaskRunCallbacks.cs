/*
 * Immutable pair of callbacks that a task run uses to report debug text and business events.
 * TaskCallbacksFactory builds both so that each becomes a reply message.
 */
using System;
using CloudStairsFramework.Domain.Runtime;

namespace TelviVio.Domain
{
    public class TaskRunCallbacks
    {
        public TaskRunCallbacks(Action<String> onDebugOutputCallback, Action<BusinessEvent> onEventCallback)
        {
            OnDebugOutputCallback = onDebugOutputCallback;
            OnEventCallback = onEventCallback;
        }

        public Action<String> OnDebugOutputCallback { get; }
        public Action<BusinessEvent> OnEventCallback { get; }
    }
}
