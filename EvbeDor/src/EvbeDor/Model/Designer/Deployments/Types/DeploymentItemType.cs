/*
 * Describes one deployment item type of an environment and acts as its factory. NewItem passes the
 * stored environment type and type name to the injected DeploymentItemFactory, so each call yields
 * a new DeploymentItem that is not added to any collection.
 */
using EvbeDor.Model.Designer.Deployments.Items;

namespace EvbeDor.Model.Designer.Deployments.Types
{
    public class DeploymentItemType
    {
        private readonly DeploymentItem.DeploymentItemFactory _deploymentItemFactory;

        internal delegate DeploymentItemType DeploymentItemTypeFactory(string environmentType, string type, string description);

        internal DeploymentItemType(DeploymentItem.DeploymentItemFactory deploymentItemFactory, string environmentType, string type, string description)
        {
            EnvironmentType = environmentType;
            Type = type;
            Description = description;

            _deploymentItemFactory = deploymentItemFactory;
        }

        public string EnvironmentType { get; private set; }

        public string Type { get; private set; }

        public string Description { get; private set; }

        public DeploymentItem NewItem()
        {
            return _deploymentItemFactory(EnvironmentType, Type);
        }
    }
}
