/*
 * Keeps deployment items in insertion order in a private list. Add appends without checking for
 * null or duplicates, and enumeration walks that list directly.
 */
using System.Collections.Generic;
using CloudStairsUtilitiesCommon.Model;

namespace EvbeDor.Model.Designer.Deployments.Items
{
    public class DeploymentItems : ConfigItems<DeploymentItem>
    {
        private List<DeploymentItem> _deploymentItems = new List<DeploymentItem>();

        internal DeploymentItems()
        {
        }

        public override IEnumerator<DeploymentItem> GetEnumerator()
        {
            return _deploymentItems.GetEnumerator();
        }

        public void Add(DeploymentItem deploymentItem)
        {
            _deploymentItems.Add(deploymentItem);
        }
    }
}
