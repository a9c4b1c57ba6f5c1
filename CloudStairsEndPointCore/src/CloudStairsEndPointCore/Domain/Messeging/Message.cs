/*
 * Message envelope with addressing fields, a payload type and data string, and a creation time
 * stamped in UTC by the constructor.
 */
using System;

namespace CloudStairsEndPointCore.Domain.Messeging
{
    public class Message
    {
        public Message()
        {
            CreatedAt = System.DateTime.UtcNow;
        }

        public string To { get; set; }
        public string ReplyTo { get; set; }
        public string From { get; set; }
        public string PayloadType { get; set; }
        public string PayloadData { get; set; }
        public DateTime CreatedAt { get; set; }
    }
}
