/*
 * Operating-system command environment type. The runtime configuration has Command and Arguments,
 * and one deployment item kind, File, has FileName and Content. Both builders are static helpers
 * that SysRuntime also calls, so the setting names and the File key that Run looks up match what
 * the designer saves.
 */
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

        /// <summary>
        /// A File deployment item: written under FileName to the command's working folder.
        /// </summary>
        internal static ConfigurationSettings NewFileItemConfig()
        {
            return new ConfigurationSettings("File", "File in the command's working folder", "FileName", "Content");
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
            return new IConfigurationBuilder[] { NewFileItemConfig() };
        }
    }
}
