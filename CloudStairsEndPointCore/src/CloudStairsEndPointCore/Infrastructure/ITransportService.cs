using System;

namespace CloudStairsEndPointCore.Infrastructure
{
    /// <summary>
    /// Carries message XML between addresses of the messaging hub. Disposing disconnects.
    /// </summary>
    public interface ITransportService : IDisposable
    {
        /// <summary>
        /// Hands the text of each message arriving at the address to onMessage; timeout bounds
        /// setting up the listener.
        /// </summary>
        void ListenOnMessages(string address, Action<string> onMessage, TimeSpan timeout);
        void SendMessage(string to, string xml);
    }
}
