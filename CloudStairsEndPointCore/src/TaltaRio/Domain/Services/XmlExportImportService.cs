/*
 * Turns objects into signed XML strings and back, using one serializer held by the service and a
 * signing service passed with each call, so callers choose the signing service per message.
 */
using CloudStairsEndPointCore.Domain;
using CloudStairsEndPointCore.Domain.BusinessTasks.Template.ImportExport;
using TelviVio.InfrastructureServices;

namespace TaltaRio.Domain.Services
{
    class XmlExportImportService
    {
        private XmlSerializerService _xmlSerializerService;
        public XmlExportImportService(XmlSerializerService xmlSerializerService)
        {
            _xmlSerializerService = xmlSerializerService;
        }

        public string ExportToXml<T>(T obj, TrustedXmlSigningService trustedSigningService)
        {
            return new XmlExportableObject<T>(obj, _xmlSerializerService)
                .Export()
                .ToSignedXml(trustedSigningService);
        }

        public T ImportFromXml<T>(string xmlObj, TrustedXmlSigningService trustedSigningService)
        {
            // On import the signing service goes to the wrapper before Import runs, and the
            // serializer is used only in the last step, ToObject.
            return new XmlImportableObject<T>(xmlObj, trustedSigningService)
                .Import()
                .ToObject(_xmlSerializerService);
        }
    }
}
