/*
 * Relays raw output text to subscribers. NotifyOutput raises OnOutput, and if nothing is
 * subscribed, the text is dropped.
 */
using System;

namespace NortaRia
{
    public interface IRawOutputSink
    {
        void NotifyOutput(string rawOutput);
        event Action<string> OnOutput;
    }
    class RawOutputSink : IRawOutputSink
    {
        public event Action<string> OnOutput;
        public void NotifyOutput(string rawOutput)
        {
            OnOutput?.Invoke(rawOutput);
        }
    }
}
