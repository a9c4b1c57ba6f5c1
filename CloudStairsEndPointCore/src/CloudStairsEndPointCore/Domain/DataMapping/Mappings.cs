using System.Collections.Generic;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace CloudStairsEndPointCore.Domain.DataMapping
{
    /// <summary>
    /// This class is mutable. After created it can be updated. But after used to create a task (wrapped on an object) 
    /// it becomes inmutable in the sense that no one should update it. The reason is because when a task is asigned to a step
    /// the detail of the step (IRuntimeStep) is captured. Because of this it should be possilbe to trust that
    /// the IRuntimeStep contsains the configration that it claims to have.
    /// </summary>
    public class Mappings : GenericMappings<string, string>
    {
        /// <summary>
        /// Parameterless constructor for XmlSerializer.
        /// </summary>
        public Mappings()
        {
        }

        /// <summary>
        /// Pass readOnly as true once the mappings back a task, so the indexer rejects later
        /// changes.
        /// </summary>
        public Mappings(Dictionary<string, string> mappings, bool readOnly) : base(mappings, readOnly)
        {
        }
    }
}
