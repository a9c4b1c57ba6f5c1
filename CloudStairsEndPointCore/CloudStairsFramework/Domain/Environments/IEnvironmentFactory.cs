using System.Collections.Generic;
using CloudStairsFramework.Domain.Configuration;

namespace CloudStairsFramework.Domain.Environments
{
    /// <summary>
    /// One environment type: makes its runtime and the configuration builders that a step of the
    /// type is designed with.
    /// </summary>
    public interface IEnvironmentFactory
    {
        IEnvironmentRuntime Runtime();
        IConfigurationBuilder RuntimeConfigBuilder();
        /// <summary>
        /// The deployment item kinds the environment accepts, one builder each; may be empty.
        /// </summary>
        IEnumerable<IConfigurationBuilder> DocumentDeploymentItemConfigBuilders();
    }
}
