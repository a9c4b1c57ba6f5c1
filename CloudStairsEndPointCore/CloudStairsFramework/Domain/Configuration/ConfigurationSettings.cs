using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace CloudStairsFramework.Domain.Configuration
{
    /// <summary>
    /// Named settings kept as text. The XML holds one Setting element per setting, with the name in
    /// Name and the value in the sibling ValueAsString:
    /// &lt;Settings&gt;&lt;Setting&gt;&lt;Name&gt;Command&lt;/Name&gt;&lt;ValueAsString&gt;sort&lt;/ValueAsString&gt;&lt;/Setting&gt;&lt;/Settings&gt;.
    /// </summary>
    public class ConfigurationSettings : IConfigurationBuilder
    {
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();

        public ConfigurationSettings(string name, string description, params string[] settingNames)
        {
            Name = name;
            Description = description;
            foreach (var settingName in settingNames)
                _values[settingName] = null;
        }

        public string Name { get; private set; }
        public string Description { get; private set; }

        public IEnumerable<string> SettingNames { get { return _values.Keys; } }

        /// <summary>
        /// An unset or unknown setting reads as null.
        /// </summary>
        public string this[string settingName]
        {
            get { return _values.TryGetValue(settingName, out var value) ? value : null; }
            set { _values[settingName] = value; }
        }

        /// <summary>
        /// Blank XML leaves the values as they are.
        /// </summary>
        public void FromXml(string xml)
        {
            if (string.IsNullOrWhiteSpace(xml))
                return;
            foreach (var setting in XDocument.Parse(xml).Descendants("Setting"))
                _values[(string)setting.Element("Name")] = (string)setting.Element("ValueAsString");
        }

        public string ToXml()
        {
            return new XElement("Settings",
                _values.Where(v => v.Value != null).Select(v =>
                    new XElement("Setting", new XElement("Name", v.Key), new XElement("ValueAsString", v.Value)))).ToString();
        }
    }
}
