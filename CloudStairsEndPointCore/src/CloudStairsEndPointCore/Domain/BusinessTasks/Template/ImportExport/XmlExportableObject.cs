/*
 * First stage of export: keeps an object and an XML serializer, and on each Export call serializes
 * the object into an XmlExportedObject that can then be signed.
 */
using TelviVio.InfrastructureServices;

namespace CloudStairsEndPointCore.Domain.BusinessTasks.Template.ImportExport
{
    class XmlExportableObject<T>
    {
        private readonly XmlSerializerService _xmlSerializer;
        private readonly T _dataObject;

        public XmlExportableObject(T dataObject, XmlSerializerService xmlSerializer)
        {
            _xmlSerializer = xmlSerializer;
            _dataObject = dataObject;
        }

        public XmlExportedObject Export()
        {
            // Serialization happens here rather than in the constructor.
            return new XmlExportedObject(_xmlSerializer.Serialize(_dataObject));
        }
    }
}
