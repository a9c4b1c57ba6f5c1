/*
 * Dictionary-backed map that can be locked read-only, enumerated as GenericMapping pairs, and read
 * from or written to XML through IXmlSerializable. XmlSerializer cannot handle a Dictionary, so
 * WriteXml converts the entries to a list of pairs before serializing, and ReadXml deserializes
 * such a list and sends each pair through the indexer, so the read-only guard also covers loading.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace CloudStairsEndPointCore.Domain.DataMapping
{
    public class GenericMappings<T1, T2> : IXmlSerializable, IEnumerable<GenericMapping<T1, T2>>
    {
        public GenericMappings()
        {
        }
        /// <summary>
        /// The dictionary is stored as given, not copied, so the caller's later changes show
        /// through even when readOnly is true.
        /// </summary>
        public GenericMappings(Dictionary<T1, T2> mappings, bool readOnly)
        {
            _mappings = mappings ?? new Dictionary<T1, T2>();
            _readOnly = readOnly;
        }

        /// <summary>
        /// Only the two-argument constructor sets this; otherwise the map stays writable.
        /// </summary>
        private bool _readOnly;
        private Dictionary<T1, T2> _mappings = new Dictionary<T1, T2>();

        public T2 this[T1 key]
        {
            get
            {
                // A missing key throws KeyNotFoundException from the dictionary.
                return _mappings[key];
            }
            set
            {
                if (_readOnly)
                {
                    throw new System.InvalidOperationException("Collection is read-only");
                }
                // Adds or overwrites, so a duplicate key replaces the earlier value.
                _mappings[key] = value;
            }
        }

        public void Remove(T1 key)
        {
            if (_readOnly)
            {
                throw new System.InvalidOperationException("Collection is read-only");
            }
            // Removing an absent key does nothing.
            _mappings.Remove(key);
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            var list = new List<GenericMapping<T1, T2>>();

            var xmlSerializer = new XmlSerializer(list.GetType());
            // ReadInnerXml consumes this element's content and leaves the reader past it.
            using (var sr = new StringReader(reader.ReadInnerXml()))
            {
                list = (List<GenericMapping<T1, T2>>) (xmlSerializer.Deserialize(sr));
            }

            foreach (var mapping in list)
            {
                // A read-only instance throws here; duplicate keys in the XML keep the last value,
                // and existing entries absent from the XML remain.
                this[mapping.Key] = mapping.Value;
            }
        }
      
        public void WriteXml(XmlWriter writer)
        {
            var list =
                _mappings.Select(
                    m =>
                        new GenericMapping<T1, T2> { Key= m.Key, Value=m.Value }).ToList();

            XmlSerializer xmlSerializer = new XmlSerializer(list.GetType());

            string xml = "";
            XmlWriterSettings ws = new XmlWriterSettings();
            ws.Indent = true;
            // The declaration is left out because WriteRaw places this text inside the outer
            // document's element.
            ws.OmitXmlDeclaration = true;

            StringWriter sw = new StringWriter();
            using (XmlWriter xw = XmlWriter.Create(sw, ws))
            {
                xmlSerializer.Serialize(xw, list);
                xml = sw.ToString();
            }
            writer.WriteRaw(xml);
        }

        public IEnumerator<GenericMapping<T1, T2>> GetEnumerator()
        {
            // Each enumeration yields new pair objects, so changing a yielded Key or Value does
            // not alter the map.
            return _mappings.Select(m => new GenericMapping<T1, T2> {Key= m.Key, Value=m.Value}).GetEnumerator();
        }
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
