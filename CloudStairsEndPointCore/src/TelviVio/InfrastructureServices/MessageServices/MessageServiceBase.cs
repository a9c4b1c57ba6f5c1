/*
 * Base for message services. It holds the export/import and signing services that subclasses use
 * for XML messages, and exposes OnMessageProduced, which subclasses raise through
 * RaiseOnMessageProduced with this service as sender.
 */
using System;
using CloudStairsEndPointCore.Domain.Messeging;
using CloudStairsEndPointCore.Domain;
using TaltaRio.Domain.Services;

namespace TelviVio.InfrastructureServices.MessageServices
{
    class MessageServiceBase
    {
        protected readonly XmlExportImportService _exportImportService;
        protected readonly TrustedXmlSigningService _trustedXmlSigningService;

        public MessageServiceBase(XmlExportImportService exportImportService, TrustedXmlSigningService trustedXmlSigningService)
        {
            _trustedXmlSigningService = trustedXmlSigningService;
            _exportImportService = exportImportService;
        }

        public event EventHandler<MessageEventArgs> OnMessageProduced;

        protected void RaiseOnMessageProduced(Message msg)
        {
            // With no subscribers the message is dropped without an error.
            if (OnMessageProduced != null)
            {
                OnMessageProduced(this, new MessageEventArgs(msg));
            }
        }
    }
}
