/*
 * Map from string keys to StepRunHostId values, reusing GenericMappings for lookup, the read-only
 * guard and XML serialization.
 */
using System.Collections.Generic;
using CloudStairsEndPointCore.Domain.DataMapping;

namespace CloudStairsEndPointCore.Domain.BusinessTasks.Template.Mapping
{
    public class StepMappings : GenericMappings<string, StepRunHostId>
    {
        public StepMappings()
        {
        }

        /// <summary>
        /// A null dictionary becomes empty in the base constructor.
        /// </summary>
        public StepMappings(Dictionary<string, StepRunHostId> mappings, bool readOnly) : base(mappings, readOnly)
        {
        }
    }
}
