/*
 * Holds template XML with the signing and export/import services and defers conversion until
 * ToObjectModel is called. Each call passes the stored XML and signing service to ImportFromXml,
 * so the object is rebuilt every time rather than cached, while TemplateXml returns the unchanged
 * text.
 */
using TelviVio.InfrastructureServices;
using TaltaRio.Domain.Services;

namespace CloudStairsEndPointCore.Domain.BusinessTasks.Template
{
    class TrustedTemplate<T>
    {
        private readonly string _templateXml;
        private readonly TrustedXmlSigningService _trustedXmlSigningService;
        private readonly XmlExportImportService _exportImportService;

        public TrustedTemplate(string templateXml, TrustedXmlSigningService trustedXmlSigningService, XmlExportImportService exportImportService)
        {
            _templateXml = templateXml;
            _trustedXmlSigningService = trustedXmlSigningService;
            _exportImportService = exportImportService;
        }

        public T ToObjectModel()
        {
            return _exportImportService.ImportFromXml<T>(_templateXml, _trustedXmlSigningService);
        }

        public string TemplateXml
        {
            get
            {
                return _templateXml;
            }
        }
    }
}
