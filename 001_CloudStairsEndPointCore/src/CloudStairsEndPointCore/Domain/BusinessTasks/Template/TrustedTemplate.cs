using TelviVio.InfrastructureServices;
using TaltaRio.Domain.Services;

namespace CloudStairsEndPointCore.Domain.BusinessTasks.Template
{
    /// <summary>
    /// Wraps template XML together with the services needed to verify and deserialize it.
    /// </summary>
    class TrustedTemplate<T>
    {
        private readonly string _templateXml;
        private readonly TrustedXmlSigningService _trustedAuthors;
        private readonly XmlExportImportService _exportImportSerivce;

        public TrustedTemplate(string templateXml, TrustedXmlSigningService trustedAuthors, XmlExportImportService exportImportSerivce)
        {
            _templateXml = templateXml;
            _trustedAuthors = trustedAuthors;
            _exportImportSerivce = exportImportSerivce;
        }

        /// <summary>
        /// Verification and deserialization run on every call. Nothing is cached.
        /// </summary>
        public T ToObjectModel()
        {
            return _exportImportSerivce.ImportFromXml<T>(_templateXml, _trustedAuthors);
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
