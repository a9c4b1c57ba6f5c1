/*
 * Data holder pairing a source step identifier with a list of deployment items.
 */
using System.Collections.Generic;

namespace CloudStairsEndPointCore.Domain.BusinessTasks.PersistenceModel
{
    public class InputDocument
    {
        public string SourceStepId { get; set; }
        public List<DeploymentItem> DeploymentItems { get; set; }
    }
}
