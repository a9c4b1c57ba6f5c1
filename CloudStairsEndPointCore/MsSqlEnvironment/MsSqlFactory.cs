/*
 * SQL Server environment type. The runtime configuration holds a single Sql setting and comes from
 * a static helper that MsSqlRuntime also uses, so the runtime and the designer read the same
 * setting name. No deployment item kinds are offered.
 */
using System.Collections.Generic;
using CloudStairsFramework.Domain.Configuration;
using CloudStairsFramework.Domain.Environments;

namespace MsSqlEnvironment
{
    public class MsSqlFactory : IEnvironmentFactory
    {
        internal static ConfigurationSettings NewRuntimeConfig()
        {
            return new ConfigurationSettings("MsSqlRuntimeConfig", "SQL to run", "Sql");
        }

        public IEnvironmentRuntime Runtime()
        {
            return new MsSqlRuntime();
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
