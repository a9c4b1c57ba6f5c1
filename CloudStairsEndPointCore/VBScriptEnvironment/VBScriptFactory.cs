/*
 * VBScript environment type. The runtime configuration holds the script text and the name of the
 * procedure to call (Script, Procedure), a runtime comes from VBScriptRuntime, and no deployment
 * item kinds are offered.
 */
using System.Collections.Generic;
using CloudStairsFramework.Domain.Configuration;
using CloudStairsFramework.Domain.Environments;

namespace VBScriptEnvironment
{
    public class VBScriptFactory : IEnvironmentFactory
    {
        internal static ConfigurationSettings NewRuntimeConfig()
        {
            return new ConfigurationSettings("VBScriptRuntimeConfig", "VBScript and the procedure to run", "Script", "Procedure");
        }

        public IEnvironmentRuntime Runtime()
        {
            return new VBScriptRuntime();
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
