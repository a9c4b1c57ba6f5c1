/*
 * Sits between runtime creation and settings: EnvironmentRuntimeFactory passes each new core
 * runtime here with its on-premises settings XML, and gets back either that runtime or an
 * impersonating wrapper built by the Autofac delegate.
 */
using CloudStairsFramework.Domain.Environments;
using TelviVio.Domain.Impersonation;
using TelviVio.Infrastructure;

namespace TelviVio.InfrastructureServices.Environments
{
    /// <summary>
    /// Decides per runtime, from the on-premises settings, whether to impersonate.
    /// </summary>
    class ImpersonatedRuntimeFactory : IEnvironmentRuntimeDecorations
    {
        private readonly ImpersonationDataFactory _impersonationDataFactory;
        /// <summary>
        /// Autofac delegate factory; each call builds a new wrapper, with the container supplying
        /// Func&lt;ImpersonableUser&gt;.
        /// </summary>
        private readonly ImpersonatedEnvironmentRuntime.Factory _impersonatedEnvironmentFactory;

        public ImpersonatedRuntimeFactory(ImpersonatedEnvironmentRuntime.Factory impersonatedEnvironmentFactory, ImpersonationDataFactory impersonationDataFactory)
        {
            _impersonatedEnvironmentFactory = impersonatedEnvironmentFactory;
            _impersonationDataFactory = impersonationDataFactory;
        }
        public IEnvironmentRuntime GetEnvironment(IEnvironmentRuntime coreRuntime, string onPremisesSettingsXml)
        {
            // Parsed on every call, so each runtime's decision follows its own settings.
            var impersonationData = _impersonationDataFactory.BuildFromXml(onPremisesSettingsXml);
            // No impersonation data means the core runtime is returned unwrapped.
            if (impersonationData == null)
                return coreRuntime;

            // The wrapper logs on only when Run is called, not here.
            return _impersonatedEnvironmentFactory(coreRuntime, impersonationData);
        }
    }
}
