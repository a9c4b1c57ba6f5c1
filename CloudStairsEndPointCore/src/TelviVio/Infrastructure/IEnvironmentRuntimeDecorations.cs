/*
 * Contract that takes a core environment runtime plus on-premises settings XML and returns the
 * runtime to use.
 */
using CloudStairsFramework.Domain.Environments;

namespace TelviVio.Infrastructure
{
    internal interface IEnvironmentRuntimeDecorations
    {
        IEnvironmentRuntime GetEnvironment(IEnvironmentRuntime coreRuntime, string onPremisesSettingsXml);
    }
}
