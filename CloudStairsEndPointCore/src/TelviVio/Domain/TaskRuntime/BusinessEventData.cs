/*
 * Holds an event name with its data items, and converts between that form, XML and a
 * BusinessEvent. ToXmlString writes a TaskEvent root with Name and Data/Item children. The XML
 * constructor reads these back, so item order and values survive a round trip.
 */
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using CloudStairsFramework.Domain.Runtime;

namespace TelviVio.Domain.TaskRuntime
{
    public class BusinessEventData
    {
        private readonly string _eventName;
        private readonly string[] _eventData = new string[0];

        public BusinessEventData(string eventXml)
        {
            // The first Name element anywhere in the document is used. If there is no Name
            // element, the XPath lookup returns null and reading Value throws.
            _eventName = XDocument.Parse(eventXml).XPathSelectElement(".//Name").Value;
            // Each Item of a Data element yields one data item, as ToXmlString writes them.
            _eventData = XDocument.Parse(eventXml).XPathSelectElements(".//Data/Item")
                .Select(e => e.Value)
                .ToArray();
        }

        /// <summary>
        /// The params array is stored as given, so changes the caller makes to that array later
        /// show through EventData.
        /// </summary>
        public BusinessEventData(string eventName, params string[] eventData)
        {
            _eventName = eventName;
            _eventData = eventData;
        }

        public string[] EventData
        {
            get { return _eventData; }
        }

        public string EventName
        {
            get { return _eventName; }
        }

        public string ToXmlString()
        {
            return new XDocument(
                    new XElement("TaskEvent",
                        new XElement("Name", EventName),
                        new XElement("Data", EventData.Select(item => new XElement("Item", item)))
                    )
                ).ToString();
        }

        public BusinessEvent ToBusinessEvent()
        {
            return new BusinessEvent(_eventName, _eventData);
        }
    }
}
