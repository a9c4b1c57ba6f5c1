using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace TelviVio.Domain
{
    /// <summary>
    /// A local environment of the endpoint and its on-premises settings, in the settings XML form
    /// (for example the Windows user to run as, or a connection string).
    /// </summary>
    public class LocalEnvironment
    {
        [XmlAttribute]
        public string Id { get; set; }

        [XmlAnyElement]
        public XmlElement OnPremisesSettings { get; set; }
    }

    /// <summary>
    /// The endpoint's local environments, filled by its start from the settings file.
    /// </summary>
    public class LocalEnvironments : List<LocalEnvironment>
    {
        /// <summary>
        /// Null when the environment is unknown or has no settings.
        /// </summary>
        public string GetOnPremisesSettings(string environmentId)
        {
            return this.FirstOrDefault(e => e.Id == environmentId)?.OnPremisesSettings?.OuterXml;
        }
    }
}
