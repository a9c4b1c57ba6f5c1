/*
 * Lists the deployment item types an environment offers, built from the names and descriptions of
 * its document deployment item config builders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CloudStairsEndPointCore.Infrastructure;
using CloudStairsUtilitiesCommon.Model;

namespace EvbeDor.Model.Designer.Deployments.Types
{
    public class DeploymentItemTypes : ConfigItems<DeploymentItemType>
    {
        private Lazy<IEnumerable<DeploymentItemType>> _deploymentTypes;

        internal DeploymentItemTypes(IEnvironmentInstanceService instanceService, DeploymentItemType.DeploymentItemTypeFactory deploymentItemTypeFactory, string environmentType)
        {
            // Lazy caches the projected sequence, not its items. Select is deferred, so each
            // enumeration calls deploymentItemTypeFactory again and yields fresh
            // DeploymentItemType objects.
            _deploymentTypes = new Lazy<IEnumerable<DeploymentItemType>>(() =>
            {
                return instanceService.GetEnvironmentFactory(environmentType).DocumentDeploymentItemConfigBuilders().Select(t =>
                {
                    return deploymentItemTypeFactory(environmentType, t.Name, t.Description);
                });
            });
        }

        public override IEnumerator<DeploymentItemType> GetEnumerator()
        {
            return _deploymentTypes.Value.GetEnumerator();
        }
    }
}
