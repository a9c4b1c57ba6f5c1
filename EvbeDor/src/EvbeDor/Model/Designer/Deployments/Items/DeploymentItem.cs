/*
 * Holds a named deployment item of a fixed type. Its configuration builder is fetched from the
 * environment factory only on the first read of Config, then reused.
 */
using System;
using System.Linq;
using CloudStairsEndPointCore.Infrastructure;
using CloudStairsFramework.Domain.Configuration;

namespace EvbeDor.Model.Designer.Deployments.Items
{
    public class DeploymentItem
    {
        private Lazy<IConfigurationBuilder> _configuration;

        public delegate DeploymentItem DeploymentItemFactory(string environmentType, string deploymentItemType);

        internal DeploymentItem(IEnvironmentInstanceService instanceService, string environmentType, string deploymentItemType)
        {
            Type = deploymentItemType;
            // Takes the first builder whose Name equals the item type. With no match First throws,
            // and Lazy rethrows that same exception on every later read of Config.
            _configuration = new Lazy<IConfigurationBuilder>(() =>
            {
                return instanceService.GetEnvironmentFactory(environmentType).DocumentDeploymentItemConfigBuilders().Where(n => n.Name == deploymentItemType).First();
            });
        }

        public string Name { get; set; }

        public string Type { get; private set; }

        public string Description { get; set; }

        public IConfigurationBuilder Config { get { return _configuration.Value; } }
    }
}
