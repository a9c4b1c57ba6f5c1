/*
 * Turns objects into XML text and back with XmlSerializer. Serialize uses the object's runtime
 * type, so Deserialize must be given that same type to read the text back.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace TelviVio.InfrastructureServices
{
    public class XmlSerializerService
    {
        public string Serialize(object obj)
        {
            using (var writer = new StringWriter())
            {
                new XmlSerializer(obj.GetType()).Serialize(writer, obj);
                return writer.ToString();
            }
        }

        public object Deserialize(string xml, Type type)
        {
            using (var reader = new StringReader(xml))
            {
                return new XmlSerializer(type).Deserialize(reader);
            }
        }
    }
}
