/*
 * Contract for a service that consumes messages, raises OnMessageProduced for produced ones and
 * reports IsExternal.
 */
using System;

namespace CloudStairsEndPointCore.Domain.Messeging.Abstract
{
    public interface IMessageService
    {
        void ConsumeMessage(Message message);
        event EventHandler<MessageEventArgs> OnMessageProduced;
        bool IsExternal { get; }
    }
}
