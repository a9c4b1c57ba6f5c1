using System.Collections.Generic;
using System.Linq;
using CloudStairsEndPointCore.Domain.Messeging.Abstract;

namespace TelviVio.InfrastructureServices.MessageServices
{
    /// <summary>
    /// Joins message services: what an external service produces is consumed by every internal
    /// one, and what an internal service produces is consumed by every external one.
    /// </summary>
    class MessageServicesHub
    {
        public MessageServicesHub(IEnumerable<IMessageService> messageServices)
        {
            var services = messageServices.ToList();
            foreach (var producer in services)
            {
                var consumers = services.Where(s => s.IsExternal != producer.IsExternal).ToList();
                producer.OnMessageProduced += (sender, e) =>
                {
                    foreach (var consumer in consumers)
                        consumer.ConsumeMessage(e.Content);
                };
            }
        }
    }
}
