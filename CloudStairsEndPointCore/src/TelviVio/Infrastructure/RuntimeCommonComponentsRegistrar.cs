/*
 * Registers shared runtime components in an Autofac container builder: environment lookup, runtime
 * creation, impersonation, XML serialization and signing. RegisterInternalTypes is virtual and the
 * builder field is protected, so subclasses can add or change registrations. It must run before
 * the container is built.
 */
using Autofac;
using CloudStairsEndPointCore.Infrastructure;
using TelviVio.InfrastructureServices.Environments;
using TelviVio.InfrastructureServices;
using TaltaRio.Domain.Services;
using TeldaTec.InfrastructureServices;
using TelviVio.InfrastructureServices.Security;
using TelviVio.Domain.Impersonation;

namespace TelviVio.Infrastructure
{
    class RuntimeCommonComponentsRegistrar
    {
        protected readonly ContainerBuilder _containerBuilder;

        public RuntimeCommonComponentsRegistrar(ContainerBuilder containerBuilder)
        {
            _containerBuilder = containerBuilder;
        }

        public virtual void RegisterInternalTypes()
        {
            _containerBuilder
                .RegisterType<EnvironmentInstanceService>()
                .AsImplementedInterfaces();

            _containerBuilder
                .RegisterType<EnvironmentRuntimeFactory>()
                .AsImplementedInterfaces();

            // Registered as itself so Autofac can supply its nested Factory delegate. The caller
            // fills the runtime and impersonation data, and Autofac resolves the Func of
            // ImpersonableUser.
            _containerBuilder
                .RegisterType<ImpersonatedEnvironmentRuntime>()
                .AsSelf();

            _containerBuilder
                .RegisterType<ImpersonatedRuntimeFactory>()
                .AsImplementedInterfaces();

            _containerBuilder
                .RegisterType<ImpersonableUser>()
                .AsSelf();

            _containerBuilder
                .RegisterType<ImpersonationData>()
                .AsSelf();

            _containerBuilder
                .RegisterType<ImpersonationDataFactory>()
                .AsSelf();

            _containerBuilder
                .RegisterType<SimpleImpersonationService>()
                .AsImplementedInterfaces();

            // One XmlSerializerService instance is kept for the container's lifetime. The other
            // registrations here get a new instance on each resolve, which is Autofac's default.
            _containerBuilder
                .RegisterType<XmlSerializerService>()
                .AsSelf()
                .SingleInstance();

            _containerBuilder
                .RegisterType<XmlSigningService>()
                .AsImplementedInterfaces();
        }
    }
}
