/*
 * Bridges a transport service. Signed XML arriving on the listen address is imported into a
 * Message and raised as OnMessageProduced. Each consumed message is exported to signed XML and
 * sent to its To address.
 */
using System;
using CloudStairsEndPointCore.Domain.Messeging.Abstract;
using CloudStairsEndPointCore.Domain.Messeging;
using CloudStairsEndPointCore.Infrastructure;
using CloudStairsEndPointCore.Domain;
using TelviVio.Domain;
using CloudStairsFramework.Domain.Environments;
using TelviVio.Domain.TaskRuntime;
using TaltaRio.Domain.Services;

namespace TelviVio.InfrastructureServices.MessageServices
{
    class RemoteHubMessageService : MessageServiceBase, IMessageService
    {
        private readonly ITransportService _transportService;
        public RemoteHubMessageService(
            ITransportService transportService,
            XmlExportImportService exportImportService, 
            TrustedXmlSigningService trustedXmlSigningService,
            string listenAddress)
            : base(exportImportService, trustedXmlSigningService)
        {                        
            _transportService = transportService;
            // Listening starts in the constructor, so messages can arrive right after
            // construction. A message raised before any handler subscribes is dropped, because
            // raising with no subscribers does nothing.
            _transportService.ListenOnMessages(listenAddress, (msgXml) =>
            {
                var msgObj = _exportImportService.ImportFromXml<Message>(msgXml, _trustedXmlSigningService);
                RaiseOnMessageProduced(msgObj);
            }, TimeSpan.FromSeconds(30));
        }


        public void ConsumeMessage(Message message)
        {
            _transportService.SendMessage(message.To, 
                _exportImportService.ExportToXml<Message>(message, _trustedXmlSigningService));
        }

        public bool IsExternal
        {
            get { return true; }
        }
    }
}
