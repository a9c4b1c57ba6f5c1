/*
 * First stage of import: holds signed XML and, on Import, has the signing service turn it into
 * verified XML, which is wrapped in an XmlImportedObject for deserialization.
 */
namespace CloudStairsEndPointCore.Domain.BusinessTasks.Template.ImportExport
{
    class XmlImportableObject<T>
    {
        private string _signedXml;
        private readonly TrustedXmlSigningService _trustedXmlSigningService;
        
        public XmlImportableObject(string signedXml, TrustedXmlSigningService trustedXmlSigningService)
        {
            _signedXml = signedXml;
            _trustedXmlSigningService = trustedXmlSigningService;
        }

        public XmlImportedObject<T> Import()
        {
            // Deserialization can only follow this step, since XmlImportedObject is built from the
            // ToVerifiedXml result.
            return new XmlImportedObject<T>(_trustedXmlSigningService.ToVerifiedXml(_signedXml));
        }
    }
}
