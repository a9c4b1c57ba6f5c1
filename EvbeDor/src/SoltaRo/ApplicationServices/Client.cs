/*
 * Builds one Autofac container that wires together the task designer model, signing,
 * trusted-author storage, messaging transport and invocation types, and exposes them through a
 * single entry object. Both constructors end up in the delegate-based one: the string form wraps
 * its fixed value in a lambda. That constructor registers every type, builds the container once
 * and resolves the designer straight away. The other members resolve from that same container.
 * Single-instance registrations, such as the task model converter and the certificate-store author
 * repository, are shared across calls, while invokers and parameter editors are created anew each
 * time.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;

using Autofac;

using GaltaNor.Infrastructure.Autofac;

using EvbeDor.Model.Designer;
using EvbeDor.Model.Designer.Deployments.Items;
using EvbeDor.Model.Designer.Deployments.Types;
using EvbeDor.Model.Designer.Steps;
using EvbeDor.Model.Designer.Types;
using EvbeDor.Model.Security;

using SoltaRo.Invocation;

using CloudStairsEndPointCore.Domain;
using CloudStairsEndPointCore.Domain.BusinessTasks.PersistenceModel;
using CloudStairsEndPointCore.Domain.Messeging;

using TeldaTec.InfrastructureServices;
using TeldaTec.Repositories.SigningConfig;

using CloudStairsMessaging.InfrastructureServices;
using CloudStairsMessaging.InfrastructureServices.Security;
using CloudStairsMessaging.InfrastructureServices.MessagingTransportService;

using TelviVio.InfrastructureServices;
using TelviVio.InfrastructureServices.MessageServices;
using TelviVio.InfrastructureServices.Settings;
using TelviVio.Infrastructure;
using TelviVio.Repositories;
using TelviVio.Repositories.SigningConfig;

using TaltaRio.Domain.Services;
using AlveRo.ApplicationServices;
using AlveRo.Infrastructure;

namespace SoltaRo.ApplicationServices
{
    /// <summary>
    /// Client object
    /// </summary>
    public class Client
    {
        /// <summary>
        /// Built once at the end of the constructor and kept for the client's lifetime; every
        /// public member after construction resolves from it.
        /// </summary>
        private IContainer _container;

        /// <summary>
        /// Initial instance arguements constructor
        /// </summary>
        /// <param name="clientCertificateOrThumbprint">Client certificate or its thumbprint</param>
        /// <param name="customTrustedAuthor">Custom trusted author</param>
        public Client(string clientCertificateOrThumbprint, string customTrustedAuthor = null)
          : this(() => { return clientCertificateOrThumbprint; }, customTrustedAuthor)
        { }

        /// <summary>
        /// Initial instance arguements constructor
        /// </summary>
        /// <param name="clientCertificateOrThumbprintFnc">Client certificate or its thumbprint</param>
        /// <param name="customTrustedAuthor">Custom trusted author</param>
        public Client(Func<string> clientCertificateOrThumbprintFnc, string customTrustedAuthor = null)
        {
            // All registrations must be added before the builder is built, so the whole wiring
            // happens in this one constructor.
            var builder = new ContainerBuilder();

            new RuntimeCommonComponentsRegistrar(builder).RegisterInternalTypes();

            new TaskParametersComponentsRegistrar(builder).RegisterInternalTypes();

            builder.RegisterType<EnvironmentTypes>().FindInternalConstructors().AsSelf();
            builder.RegisterType<EnvironmentType>().FindInternalConstructors().AsSelf();
            builder.RegisterType<TaskSteps>().FindInternalConstructors().AsSelf();
            builder.RegisterType<TaskStep>().FindInternalConstructors().AsSelf();
            builder.RegisterType<TaskStepAssemblies>().FindInternalConstructors().AsSelf();
            builder.RegisterType<TaskProject>().FindInternalConstructors().AsSelf();
            builder.RegisterType<EvbeDor.Model.Designer.InputDocument>().FindInternalConstructors().AsSelf();
            builder.RegisterType<DeploymentItemType>().FindInternalConstructors().AsSelf();
            builder.RegisterType<DeploymentItemTypes>().FindInternalConstructors().AsSelf();
            builder.RegisterType<EvbeDor.Model.Designer.Deployments.Items.DeploymentItem>().FindInternalConstructors().AsSelf();
            builder.RegisterType<DeploymentItems>().FindInternalConstructors().AsSelf();
            builder.RegisterType<XmlSerializerService>().FindInternalConstructors().AsSelf();

            // Registered as a single instance, so every designer, template or project resolved
            // from this client shares one converter.
            builder.RegisterType<TaskModelConverter>().FindInternalConstructors().AsSelf().SingleInstance();
            builder.RegisterType<TaskTemplate>().FindInternalConstructors().AsSelf();
            builder.RegisterType<TaskProject>().FindInternalConstructors().AsSelf();
            builder.RegisterType<TaskDesigner>().FindInternalConstructors().AsSelf();

            // The delegate itself, not its current result, is handed to the repository as its
            // certificateOrThumbprint argument. As a single instance, the repository is created
            // once and returned unchanged by every Signing access.
            builder.RegisterType<CertStoreDefaultAuthorRepository>().AsImplementedInterfaces().AsSelf().WithParameter("certificateOrThumbprint", clientCertificateOrThumbprintFnc).SingleInstance();

            builder.RegisterType<SharedSettings>().FindInternalConstructors().AsSelf();

            builder.RegisterType<Message>().FindInternalConstructors().AsSelf();
            builder.RegisterType<Invoker>().FindInternalConstructors().AsSelf();

            builder.RegisterType<ParametersEditor>().FindInternalConstructors().AsSelf();

            // With no service named, Autofac exposes the type as itself, so it is still resolvable
            // by its concrete type.
            builder.RegisterType<EncryptDescryptService>()
              .FindInternalConstructors();

            // Each lambda resolves EndPointRuntimeSettings when the transport is constructed, not
            // when the client is built, so the host, port and credentials reflect the settings at
            // that later time. Both clientId and user take MessagingEndPointUserName.
            builder.RegisterType<MessagingTransportService>()
              .FindInternalConstructors()
              .AsSelf()
              .WithParameter(
                (p, c) => p.Name == "host",
                (p, c) => c.Resolve<EndPointRuntimeSettings>().MessagingEndPointHost
                )
              .WithParameter(
                (p, c) => p.Name == "port",
                (p, c) => c.Resolve<EndPointRuntimeSettings>().MessagingEndPointPort
                )
              .WithParameter(
                (p, c) => p.Name == "clientId",
                (p, c) => c.Resolve<EndPointRuntimeSettings>().MessagingEndPointUserName
                )
              .WithParameter(
                (p, c) => p.Name == "user",
                (p, c) => c.Resolve<EndPointRuntimeSettings>().MessagingEndPointUserName
                )
              .WithParameter(
                (p, c) => p.Name == "password",
                (p, c) => c.Resolve<EndPointRuntimeSettings>().MessagingEndPointUserPassword
                );

            // The instance is created here from the constructor argument; when that argument is
            // omitted, its Certificate is null.
            builder.RegisterInstance(new CustomTrustedAuthor() { Certificate = customTrustedAuthor });

            // The root path is the folder of the assembly holding the runtime type of this object.
            // For a subclass declared in another assembly, that is the subclass's folder.
            builder.RegisterType<FileSystemPersistedStorage>()
              .FindInternalConstructors()
              .WithParameter("rootPath", Path.GetDirectoryName(GetType().Assembly.Location));

            builder.RegisterType<FsTrustedAuthorsRepository>().AsImplementedInterfaces();

            builder.RegisterType<XmlExportImportService>().AsSelf();

            builder.RegisterType<RemoteHubMessageService>().FindInternalConstructors().AsSelf();

            // The fully qualified name selects the CloudStairsEndPointCore signing service,
            // registered only under its own type.
            builder.RegisterType<CloudStairsEndPointCore.Domain.TrustedXmlSigningService>().As<CloudStairsEndPointCore.Domain.TrustedXmlSigningService>();

            // This second registration adds the interface services; the earlier one exposed the
            // type as itself, so both forms can be resolved.
            builder.RegisterType<FileSystemPersistedStorage>()
              .FindInternalConstructors()
              .AsImplementedInterfaces()
              .WithParameter("rootPath", Path.GetDirectoryName(GetType().Assembly.Location));

            // For interfaces registered more than once, Autofac returns the last registration by
            // default, so this one serves ITrustedAuthorsRepository if both implement it.
            builder.RegisterType<FsTrustedAuthorsRepository>()
             .FindInternalConstructors()
             .AsImplementedInterfaces();

            _container = builder.Build();

            // Resolving the designer eagerly makes registration problems on its dependency chain
            // surface during construction rather than on first use.
            Designer = _container.Resolve<TaskDesigner>();
        }

        /// <summary>
        /// Task designer
        /// </summary>
        public TaskDesigner Designer
        {
            get; private set;
        }

        /// <summary>
        /// Invocation
        /// </summary>
        /// <param name="user">User name</param>
        /// <param name="password">User password</param>
        /// <returns>Invocation</returns>
        public Invoker NewInvoker(string user, string password)
        {
            // The invoker is not single-instance, so each call returns a fresh object, and
            // credentials set on one never leak into another.
            var invoker = _container.Resolve<Invoker>();
            invoker.User = user;
            invoker.Password = password;

            return invoker;
        }

        /// <summary>
        /// Parameter value editor
        /// </summary>
        /// <returns>Parameters editor</returns>
        public ParametersEditor NewParametersEditor()
        {
            // Each call returns a new editor, since this type has no single-instance scope.
            return _container.Resolve<ParametersEditor>();
        }

        /// <summary>
        /// Signing
        /// </summary>
        public CertStoreDefaultAuthorRepository Signing
        {
            get
            {
                // The repository was registered as a single instance, so this returns the same
                // object on every read.
                return _container.Resolve<CertStoreDefaultAuthorRepository>();
            }
        }

        /// <summary>
        /// Trusted authors certificates
        /// </summary>
        public System.Collections.Generic.IEnumerable<X509Certificate2> TrustedAuthors
        {
            get
            {
                // The repository is resolved again on each read and asked for its certificates
                // then, so later changes in storage can appear between reads.
                return _container.Resolve<ITrustedAuthorsRepository>().GetTrustedAuthors();
            }
        }
    }
}
