/*
 * Contract creating an environment runtime from an environment type, on-premises settings and
 * runtime configuration XML.
 */
using CloudStairsFramework.Domain.Environments;

namespace TelviVio.Infrastructure
{
    public interface IEnvironmentRuntimeFactory
    {
        IEnvironmentRuntime CreateRuntime(string environmentType, string onPremisesSettings, string environmentRuntimeConfigXml);
    }
}
