/*
 * Holds a source step plus deployment item types and deployment items that are built lazily from
 * factory delegates. Each factory runs on the first read of its property, and that result is
 * reused afterwards, so building this object calls neither factory.
 */
namespace EvbeDor.Model.Designer {
    using System;

    using EvbeDor.Model.Designer.Deployments.Items;
    using EvbeDor.Model.Designer.Deployments.Types;
    using EvbeDor.Model.Designer.Steps;
    using CloudStairsEndPointCore.Infrastructure;

    public class InputDocument {
        private Lazy<DeploymentItemTypes> _deploymentTypes;
        private Lazy<DeploymentItems>     _deploymentItems;

        internal InputDocument(IEnvironmentInstanceService instanceService, Func<string, DeploymentItemTypes> deploymentItemTypes
            , Func<DeploymentItems> deploymentItems, string environmentType) {
            // The lambda captures environmentType and passes it to the factory only when
            // DeploymentItemTypes is first read.
            _deploymentTypes = new Lazy<DeploymentItemTypes>(() => { return deploymentItemTypes.Invoke(environmentType); });
            _deploymentItems = new Lazy<DeploymentItems>(() => { return deploymentItems.Invoke(); });
        }

        public TaskStep SourceStep { get; set; }
        public DeploymentItemTypes DeploymentItemTypes { get { return _deploymentTypes.Value; } }
        public DeploymentItems DeploymentItems { get { return _deploymentItems.Value; } }
    }
}
