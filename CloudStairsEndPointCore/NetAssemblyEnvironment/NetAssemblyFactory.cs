/*
 * .NET assembly environment type. The runtime configuration names a type and a public static
 * method (TypeName, MethodName) and comes from a helper that NetAssemblyRuntime also uses, so both
 * sides agree on the names. No deployment item kinds are offered.
 */
using System.Collections.Generic;
using CloudStairsFramework.Domain.Configuration;
using CloudStairsFramework.Domain.Environments;

namespace NetAssemblyEnvironment
{
    public class NetAssemblyFactory : IEnvironmentFactory
    {
        internal static ConfigurationSettings NewRuntimeConfig()
        {
            return new ConfigurationSettings("NetAssemblyRuntimeConfig", "Public static method of the step's assemblies", "TypeName", "MethodName");
        }

        public IEnvironmentRuntime Runtime()
        {
            return new NetAssemblyRuntime();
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
