/*
 * Provides the certificates, signing services, settings, container and builders shared by the
 * endpoint and persistence tests. Three self-signed authors are created once, in static fields,
 * when the class is first used. Settings makes the endpoint sign as EndPoint and trust only
 * Client, so requests RunRequest builds with its defaults pass, while any part signed by Stranger
 * is refused. SampleSteps supplies the method that NetAssembly steps load from this assembly's
 * bytes.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Autofac;
using CloudStairsEndPoint;
using CloudStairsEndPointCore.Domain;
using CloudStairsEndPointCore.Domain.BusinessTasks.PersistenceModel;
using CloudStairsEndPointCore.Domain.BusinessTasks.PersistenceModel.TaskParameters;
using CloudStairsEndPointCore.Domain.BusinessTasks.Template;
using CloudStairsFramework.Domain.Configuration;
using CloudStairsMessaging.InfrastructureServices;
using EvbeDor.Model.Security;
using TaltaRio.Domain.Services;
using TelviVio.InfrastructureServices;

namespace CloudStairs.Tests
{
    /// <summary>
    /// Signing authors made for the tests, and the endpoint's container as its start builds it.
    /// </summary>
    static class TestAuthors
    {
        /// <summary>
        /// Each author has a 2048-bit RSA key, is valid from one day ago for one year, and is
        /// signed with SHA-256 and PKCS#1 padding.
        /// </summary>
        public static readonly X509Certificate2 Client = NewAuthor("CloudStairs Test Client");
        public static readonly X509Certificate2 EndPoint = NewAuthor("CloudStairs Test EndPoint");
        public static readonly X509Certificate2 Stranger = NewAuthor("CloudStairs Test Stranger");

        static X509Certificate2 NewAuthor(string name)
        {
            using (var rsa = RSA.Create(2048))
            {
                var request = new CertificateRequest("CN=" + name, rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                var certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
                // The new certificate is exported with its private key as PFX and loaded back
                // without a password, giving the instance held in the static fields.
                return X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pfx), null);
            }
        }

        /// <summary>
        /// PFX includes the private key and is used wherever an author must sign. Cer holds only
        /// the public certificate, for trust lists.
        /// </summary>
        public static string Pfx(X509Certificate2 author) => Convert.ToBase64String(author.Export(X509ContentType.Pfx));
        public static string Cer(X509Certificate2 author) => Convert.ToBase64String(author.Export(X509ContentType.Cert));

        /// <summary>
        /// Signs as the author and trusts the given authors.
        /// </summary>
        public static TrustedXmlSigningService Signing(X509Certificate2 author, params X509Certificate2[] trusted)
        {
            var trustedCer = new List<string>();
            foreach (var t in trusted) trustedCer.Add(Cer(t));
            // The author's PFX is supplied through a delegate. With no trusted authors given, the
            // service trusts nobody, which is fine for a signer that never imports.
            return new TrustedXmlSigningService(new CertStoreDefaultAuthorRepository(() => Pfx(author)), new SettingsTrustedAuthorsRepository(trustedCer), new XmlSigningService());
        }

        public static EndPointRuntimeSettings Settings(string localEnvironmentSettingsXml = "<Settings />")
        {
            // The skeleton declares one local environment with Id "local", the EnvironmentId that
            // RunRequest gives every step. The settings XML passed in is inserted as it is.
            var settings = (EndPointRuntimeSettings)new XmlSerializerService().Deserialize(
                "<EndPointRuntimeSettings><LocalEnvironments><LocalEnvironment Id=\"local\">" + localEnvironmentSettingsXml + "</LocalEnvironment></LocalEnvironments></EndPointRuntimeSettings>",
                typeof(EndPointRuntimeSettings));
            // A fresh id on every call keeps containers built for different tests apart.
            settings.EndPointId = "test-" + Guid.NewGuid().ToString("N");
            settings.MessagingEndPointHost = "messaging.example";
            settings.MessagingEndPointPort = 5671;
            settings.MessagingEndPointUserName = "cloudstairs";
            settings.MessagingEndPointUserPassword = "cloudstairs";
            // The endpoint signs its own output as EndPoint and accepts only Client-signed input.
            settings.SigningCertificate = Pfx(EndPoint);
            settings.TrustedAuthors.Add(Cer(Client));
            return settings;
        }

        public static IContainer EndPointContainer(EndPointRuntimeSettings settings)
        {
            var builder = new ContainerBuilder();
            new EndPointComponentsRegistrar(builder, settings).RegisterInternalTypes();
            return builder.Build();
        }

        public static StepRuntimeTemplate Step(string id, string environmentType, params string[] settingNamesAndValues)
        {
            var config = new ConfigurationSettings("config", "");
            // Arguments are read as name, value pairs. An odd count throws
            // IndexOutOfRangeException when reading i + 1.
            for (int i = 0; i < settingNamesAndValues.Length; i += 2)
                config[settingNamesAndValues[i]] = settingNamesAndValues[i + 1];
            // Each step gets an input document with an empty deployment list, so there are no
            // items to deploy.
            return new StepRuntimeTemplate(id, environmentType, config.ToXml())
            {
                InputDocument = new InputDocument { DeploymentItems = new List<DeploymentItem>() }
            };
        }

        /// <summary>
        /// A run request as the invoker makes it: the task template signed by the designer, the
        /// parameters (each step given the variable, when one is named), and the whole signed by the
        /// invoker.
        /// </summary>
        public static string RunRequest(TaskTemplate task, string inputDocument, X509Certificate2 designer = null, X509Certificate2 invoker = null, string variable = null, object value = null)
        {
            var exportImport = new XmlExportImportService(new XmlSerializerService());
            var parameters = new StepsParametersTemplate();
            // Every step receives the same input document and the local environment, plus the
            // variable when one is named.
            foreach (var step in task.Steps)
            {
                var stepParameters = new StepParametersTemplate { StepId = step.StepId, EnvironmentId = "local", InputDocument = inputDocument };
                if (variable != null)
                    stepParameters.InputVariables.Add(new StepInputVariableTemplate { Name = variable, Value = value });
                parameters.StepParameters.Add(stepParameters);
            }
            // The template is signed by the designer and the parameters always by Client. Both
            // signed XML strings then sit inside the outer document, which the invoker signs, so
            // both layers are checked.
            var taskRunTemplate = new TaskRunTemplate
            {
                TaskTemplateXml = exportImport.ExportToXml(task, Signing(designer ?? Client)),
                TaskParametersXml = exportImport.ExportToXml(parameters, Signing(Client))
            };
            // With both author arguments null, every layer is signed by Client and passes the
            // endpoint's trust check.
            return exportImport.ExportToXml(taskRunTemplate, Signing(invoker ?? Client));
        }
    }

    /// <summary>
    /// A public static method for NetAssembly steps, loaded from this test assembly's bytes.
    /// </summary>
    public static class SampleSteps
    {
        /// <summary>
        /// Writes debug output, raises one event, then returns the reversed input with the suffix
        /// variable appended, for example "abc" with suffix "?" gives "cba?". The variables must
        /// contain "suffix", since it is read by indexer.
        /// </summary>
        public static string Reverse(string input, IDictionary<string, object> variables, Action<string> debugOutput, Action<CloudStairsFramework.Domain.Runtime.BusinessEvent> raiseEvent)
        {
            debugOutput("reversing " + input);
            // The suffix is turned into a string for the event data, so the event carries two
            // strings.
            raiseEvent(new CloudStairsFramework.Domain.Runtime.BusinessEvent("Reversed", new[] { input, Convert.ToString(variables["suffix"]) }));
            var chars = input.ToCharArray();
            Array.Reverse(chars);
            return new string(chars) + variables["suffix"];
        }
    }
}
