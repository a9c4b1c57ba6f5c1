/*
 * Creates a configured environment runtime for a named environment type. It gets a new factory
 * from the instance service and asks that factory for a runtime. The decorator then wraps or
 * replaces the runtime using the on-premises settings, and settings are applied to whatever the
 * decorator returned.
 */
using CloudStairsFramework.Domain.Environments;
using CloudStairsEndPointCore.Infrastructure;
using System;
using TelviVio.Infrastructure;

namespace TelviVio.InfrastructureServices.Environments
{
    class EnvironmentRuntimeFactory : IEnvironmentRuntimeFactory
    {
        private readonly IEnvironmentRuntimeDecorations _runtimeDecorator;
        private readonly IEnvironmentInstanceService _environmentInstanceService;

        public EnvironmentRuntimeFactory(IEnvironmentInstanceService environmentInstanceService, IEnvironmentRuntimeDecorations runtimeDecorator)
        {
            // Both dependencies are checked here, so a missing one fails at construction and not
            // on the first CreateRuntime call.
            if (environmentInstanceService == null)
                throw new ArgumentNullException("environmentInstanceService");
            if (runtimeDecorator == null)
                throw new ArgumentNullException("runtimeDecorator");

            _environmentInstanceService = environmentInstanceService;
            _runtimeDecorator = runtimeDecorator;
        }

        public IEnvironmentRuntime CreateRuntime(string environmentType, string onPremisesSettingsXml, string environmentRuntimeConfigXml)
        {
            var runtime = _runtimeDecorator
                .GetEnvironment(
                    _environmentInstanceService.GetEnvironmentFactory(environmentType).Runtime(),
                    onPremisesSettingsXml);

            // Settings go to the runtime the decorator returned, not to the undecorated one.
            runtime.SetSettings(environmentRuntimeConfigXml, onPremisesSettingsXml);
            return runtime;
        }
    }
}
