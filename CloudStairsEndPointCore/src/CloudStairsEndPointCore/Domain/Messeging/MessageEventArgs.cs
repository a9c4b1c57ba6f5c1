/*
 * Event arguments carrying one Message, fixed at construction since Content has a private setter.
 */
using System;

namespace CloudStairsEndPointCore.Domain.Messeging
{
    public class MessageEventArgs : EventArgs
    {
        public MessageEventArgs(Message content)
        {
            Content = content;
        }

        public Message Content { get; private set; }
    }
}
