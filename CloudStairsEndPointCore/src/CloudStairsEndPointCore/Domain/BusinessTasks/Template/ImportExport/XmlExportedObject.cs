/*
 * Second stage of export: holds serialized XML and hands it to a signing service to get the signed
 * text.
 */
namespace CloudStairsEndPointCore.Domain.BusinessTasks.Template.ImportExport
{
    class XmlExportedObject
    {
        private readonly string _rawXml;

        public XmlExportedObject(string rawXml)
        {
            _rawXml = rawXml;
        }
       
        /// <summary>
        /// The signing service is passed per call, not stored, so one instance can be signed with
        /// different services.
        /// </summary>
        public string ToSignedXml(TrustedXmlSigningService trustedXmlSigningService)
        {
            return trustedXmlSigningService.SignXml(_rawXml);
        }
    }
}
