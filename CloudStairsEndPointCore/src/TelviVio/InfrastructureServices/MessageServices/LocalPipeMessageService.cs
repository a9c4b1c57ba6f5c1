/*
 * Message service that reports itself as external. ConsumeMessage always throws
 * NotSupportedException, and the class adds nothing else to its base.
 */
using System;
using CloudStairsEndPointCore.Domain.Messeging.Abstract;
using CloudStairsEndPointCore.Domain.Messeging;
using CloudStairsEndPointCore.Domain;
using TaltaRio.Domain.Services;

namespace TelviVio.InfrastructureServices.MessageServices
{
    class LocalPipeMessageService : MessageServiceBase, IMessageService
    {
        public LocalPipeMessageService(XmlExportImportService exportImportService, TrustedXmlSigningService trustedXmlSigningService)
            : base(exportImportService, trustedXmlSigningService)
        {
        }


        public bool IsExternal
        {
            get { return true; }
        }

        public void ConsumeMessage(Message message)
        {
            throw new NotSupportedException();
        }
    }
}
