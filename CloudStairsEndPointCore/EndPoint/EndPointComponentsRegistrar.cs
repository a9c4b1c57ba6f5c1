/*
 * Wires the endpoint's dependency container on top of the shared runtime registrations, using
 * values from the deserialized settings file, and turns the settings' Base64 trusted-author
 * certificates into X509 objects. The task-run service, runtime state, task-run message service,
 * transport and hub message service are single instances for the container's life, so every part
 * that resolves the transport shares one broker connection. RegisterInternalTypes must run before
 * the container is built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Autofac;
using CloudStairsEndPointCore.Domain;
using CloudStairsEndPointTrustedStore.Repositories;
using CloudStairsMessaging.InfrastructureServices;
using CloudStairsMessaging.InfrastructureServices.Messaging;
using CloudStairsMessaging.InfrastructureServices.MessagingTransportService;
using EvbeDor.Model.Security;
using TaltaRio.Domain.Services;
using TelviVio.Domain;
using TelviVio.Domain.TaskRuntime;
using TelviVio.Infrastructure;
using TelviVio.InfrastructureServices;
using TelviVio.InfrastructureServices.MessageServices;
using TelviVio.InfrastructureServices.Settings;
using TelviVio.Repositories;

namespace CloudStairsEndPoint
{
    /// <summary>
    /// The runtime's shared services plus the endpoint's own: its signing author and trusted
    /// authors, its local environments, the task queue, the message services and the transport to
    /// the broker.
    /// </summary>
    class EndPointComponentsRegistrar : RuntimeCommonComponentsRegistrar
    {
        /// <summary>
        /// Kept so the registration lambdas below can read the settings when they are resolved, not
        /// only at registration.
        /// </summary>
        private readonly EndPointRuntimeSettings _settings;

        public EndPointComponentsRegistrar(ContainerBuilder containerBuilder, EndPointRuntimeSettings settings)
            : base(containerBuilder)
        {
            _settings = settings;
        }

        public override void RegisterInternalTypes()
        {
            // Shared registrations come first, because in Autofac the last registration of a
            // service becomes its default, so the endpoint's own registrations below win over any
            // shared ones for the same service.
            base.RegisterInternalTypes();

            _containerBuilder.RegisterType<XmlExportImportService>().AsSelf();
            _containerBuilder.RegisterType<TrustedXmlSigningService>().AsSelf();
            // The certificate is passed as a delegate, so it is read from the settings only when
            // the repository calls it.
            _containerBuilder.RegisterInstance(new CertStoreDefaultAuthorRepository(() => _settings.SigningCertificate)).As<IDefaultAuthorRepository>();
            // Built here, so the Base64 decoding runs during registration, and a malformed entry
            // throws FormatException before the container exists.
            _containerBuilder.RegisterInstance(new SettingsTrustedAuthorsRepository(_settings.TrustedAuthors)).As<ITrustedAuthorsRepository>();
            // RegisterInstance without As registers the object under its own type,
            // LocalEnvironments.
            _containerBuilder.RegisterInstance(_settings.LocalEnvironments);

            // One queue for the endpoint, so tasks run one after another.
            _containerBuilder.RegisterType<BusinessTaskRunService>().AsImplementedInterfaces().SingleInstance();
            _containerBuilder.RegisterType<RuntimeState>().AsSelf().SingleInstance();
            _containerBuilder.RegisterType<TaskCallbacksFactory>().AsSelf();
            _containerBuilder.RegisterType<TaskRunMessageService>().AsSelf().SingleInstance();

            // Autofac runs the lambda on first resolve, so the broker connection and the read of
            // the trusted-certificate folder happen then. The client id is "endpoint-" plus the
            // id, for example "endpoint-42". With cleanSession false, the broker keeps the MQTT
            // session, and no client certificate is offered.
            _containerBuilder
                .Register(c => new MessagingTransportService(new MessagingConnectionInfo(
                    _settings.MessagingEndPointHost, _settings.MessagingEndPointPort, "endpoint-" + _settings.EndPointId,
                    _settings.MessagingEndPointUserName, _settings.MessagingEndPointUserPassword,
                    TrustedCertificates.Certificates, false, null)))
                .As<CloudStairsEndPointCore.Infrastructure.ITransportService>()
                .SingleInstance();
            // The listen address comes from the endpoint id, so each endpoint receives only
            // requests sent to its own run-task address.
            _containerBuilder.RegisterType<RemoteHubMessageService>()
                .AsSelf()
                .SingleInstance()
                .WithParameter("listenAddress", new SharedSettings().GetInvokeRunTaskPath(_settings.EndPointId));
        }
    }

    /// <summary>
    /// The authors the endpoint trusts, as Base64 certificates from its settings.
    /// </summary>
    class SettingsTrustedAuthorsRepository : ITrustedAuthorsRepository
    {
        private readonly List<X509Certificate2> _trustedAuthors;

        public SettingsTrustedAuthorsRepository(IEnumerable<string> trustedAuthors)
        {
            // Decoded once at construction, so an empty list means no author is trusted.
            _trustedAuthors = trustedAuthors.Select(a => X509CertificateLoader.LoadCertificate(Convert.FromBase64String(a))).ToList();
        }

        public IEnumerable<X509Certificate2> GetTrustedAuthors()
        {
            return _trustedAuthors;
        }
    }
}
