using System.Collections.Generic;
using CloudStairsFramework.Domain.Configuration;
using CloudStairsFramework.Domain.Environments;

namespace SysEnvironment
{
    public class SysFactory : IEnvironmentFactory
    {
        internal static ConfigurationSettings NewRuntimeConfig()
        {
            return new ConfigurationSettings("SysRuntimeConfig", "Operating-system command", "Command", "Arguments");
        }

        public IEnvironmentRuntime Runtime()
        {
            return new SysRuntime();
        }

        public IConfigurationBuilder RuntimeConfigBuilder()
        {
            return NewRuntimeConfig();
        }

        public IEnumerable<IConfigurationBuilder> DocumentDeploymentItemConfigBuilders()
        {
            return new IConfigurationBuilder[0];
        }
    }
}
