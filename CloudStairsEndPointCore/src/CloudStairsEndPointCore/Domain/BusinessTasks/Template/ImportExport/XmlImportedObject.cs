/*
 * Final stage of import: holds verified XML and deserializes it as type T.
 */
using TelviVio.InfrastructureServices;

namespace CloudStairsEndPointCore.Domain.BusinessTasks.Template.ImportExport
{
    class XmlImportedObject<T>
    {

        private string _rawXml;

        public XmlImportedObject(string rawXml)
        {
            _rawXml = rawXml;
        }

        public T ToObject(XmlSerializerService xmlSerializer)
        {
            // The result is cast to T, so a serializer returning another type throws
            // InvalidCastException.
            return (T)xmlSerializer.Deserialize(_rawXml, typeof(T));
        }
    }
}
