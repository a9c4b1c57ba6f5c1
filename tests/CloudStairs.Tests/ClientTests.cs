/*
 * Tests the client SDK end to end: designing tasks and persisting them as signed XML, editing
 * exported parameters, invoking a task on a running endpoint through the broker, and picking the
 * signing certificate. NewClient writes the endpoint's certificate into the TrustedAuthors folder
 * before building a Client. DesignTask builds the one-step sort project that several tests extend.
 * Signing and trust checks work by swapping in a stranger's certificate as the author.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using CloudStairsEndPoint;
using CloudStairsFramework.Domain.Configuration;
using CloudStairsFramework.Domain.Runtime;
using SoltaRo.ApplicationServices;
using SoltaRo.Invocation;
using Xunit;

namespace CloudStairs.Tests
{
    public class ClientTests
    {
        /// <summary>
        /// A client signing as the test client, trusting the endpoint's certificate stored in the
        /// TrustedAuthors folder beside the SDK and its own certificate as the custom author.
        /// </summary>
        static Client NewClient(X509Certificate2 author = null)
        {
            // The folder sits beside the assembly that defines Client, and the certificate is
            // written before the Client is built; the last test expects it listed ahead of the
            // client's own certificate.
            var folder = Path.Combine(Path.GetDirectoryName(typeof(Client).Assembly.Location), "TrustedAuthors");
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(Path.Combine(folder, "endpoint.cer"), TestAuthors.EndPoint.Export(X509ContentType.Cert));
            return new Client(TestAuthors.Pfx(author ?? TestAuthors.Client), TestAuthors.Cer(TestAuthors.Client));
        }

        /// <summary>
        /// A Sys step that sorts its input file, then a step of each other type, the last one
        /// taking the first one's output.
        /// </summary>
        static EvbeDor.Model.Designer.TaskProject DesignTask(Client client)
        {
            var designer = client.Designer;
            var project = designer.NewProject();
            project.Description = "sorts";
            // Single also checks that exactly one step type is named SysEnvironment.
            var sort = designer.StepTypes.Single(t => t.Type == "SysEnvironment").NewStep();
            sort.Name = "sort";
            ((ConfigurationSettings)sort.RuntimeConfig)["Command"] = "sh";
            ((ConfigurationSettings)sort.RuntimeConfig)["Arguments"] = "-c \"sort input.txt; echo sorted 1>&2\"";
            // The Sys step offers exactly one deployment item type, while the other step types
            // offer none, as the first test asserts.
            var file = sort.InputDocument.DeploymentItemTypes.Single().NewItem();
            file.Name = "input";
            ((ConfigurationSettings)file.Config)["FileName"] = "input.txt";
            ((ConfigurationSettings)file.Config)["Content"] = "pear\napple\n";
            sort.InputDocument.DeploymentItems.Add(file);
            // who becomes the single input variable of this step, which the parameters test fills
            // in after export.
            sort.InputVariables.Add("who");
            project.Steps.Add(sort);
            return project;
        }

        [Fact]
        public void DesignedTaskPersistsAsSignedXmlAndLoadsBack()
        {
            var client = NewClient();
            // Step type names are sorted before comparing, so their listed order does not matter.
            Assert.Equal(new[] { "MsSqlEnvironment", "NetAssemblyEnvironment", "SysEnvironment", "VBScriptEnvironment" }, client.Designer.StepTypes.Select(t => t.Type).OrderBy(t => t));
            var project = DesignTask(client);
            foreach (var type in new[] { "NetAssemblyEnvironment", "VBScriptEnvironment", "MsSqlEnvironment" })
            {
                var step = client.Designer.StepTypes.Single(t => t.Type == type).NewStep();
                step.Name = type;
                Assert.Empty(step.InputDocument.DeploymentItemTypes);
                project.Steps.Add(step);
            }
            // The last step takes its input from the first, so the persisted XML must keep a
            // reference between steps.
            project.Steps.Last().InputDocument.SourceStep = project.Steps.First();

            var xml = client.Designer.Persist(project);
            Assert.Contains("<Signature", xml);
            var loaded = client.Designer.LoadXml(xml);

            Assert.Equal(project.Id, loaded.Id);
            Assert.Equal(project.Steps.Select(s => s.Name + s.Type + s.RuntimeConfig.ToXml()), loaded.Steps.Select(s => s.Name + s.Type + s.RuntimeConfig.ToXml()));
            Assert.Equal(((ConfigurationSettings)project.Steps.First().InputDocument.DeploymentItems.Single().Config)["Content"], ((ConfigurationSettings)loaded.Steps.First().InputDocument.DeploymentItems.Single().Config)["Content"]);
            // Same, not Equal: the loaded reference must point at the loaded first step itself,
            // not at a copy of it.
            Assert.Same(loaded.Steps.First(), loaded.Steps.Last().InputDocument.SourceStep);
            Assert.Equal(new[] { "who" }, loaded.Steps.First().InputVariables);

            // A project signed by the stranger is refused by a client that does not trust that
            // author.
            var strangersXml = NewClient(TestAuthors.Stranger).Designer.Persist(project);
            Assert.Throws<UnauthorizedAccessException>(() => client.Designer.LoadXml(strangersXml));
        }

        [Fact]
        public void ExportedParametersAreEditedSavedAndLoadedAndTwoEndPointsAreRefused()
        {
            var client = NewClient();
            var parameters = client.Designer.ExportParameters(DesignTask(client));
            parameters.EndPointId = "e1";
            parameters.Steps.Single().InputVariables.Single().Value = "tester";
            parameters.Steps.Single().EnvironmentId = "local";
            var editor = client.NewParametersEditor();

            // The round trip through ToXml and FromXml must keep the endpoint, step name and
            // variable value.
            var loaded = editor.FromXml(editor.ToXml(parameters));
            Assert.Equal("e1", loaded.EndPointId);
            Assert.Equal("sort", loaded.Steps.Single().StepName);
            Assert.Equal("tester", loaded.Steps.Single().InputVariables.Single().Value);

            var template = new TaltaRio.Domain.Services.XmlExportImportService(new TelviVio.InfrastructureServices.XmlSerializerService());
            // This template is built directly from the persistence model and gives its two steps
            // different endpoints, e1 and e2; FromXml refuses it even though the client signed it.
            var twoEndPoints = new CloudStairsEndPointCore.Domain.BusinessTasks.PersistenceModel.TaskParameters.StepsParametersTemplate();
            twoEndPoints.StepParameters.Add(new CloudStairsEndPointCore.Domain.BusinessTasks.PersistenceModel.TaskParameters.StepParametersTemplate { StepId = "a", EndPointId = "e1" });
            twoEndPoints.StepParameters.Add(new CloudStairsEndPointCore.Domain.BusinessTasks.PersistenceModel.TaskParameters.StepParametersTemplate { StepId = "b", EndPointId = "e2" });
            var xml = template.ExportToXml(twoEndPoints, TestAuthors.Signing(TestAuthors.Client));
            Assert.Throws<ApplicationException>(() => editor.FromXml(xml));
        }

        [Fact]
        public void InvokerRunsTheTaskOnTheEndPointThroughTheBroker()
        {
            var client = NewClient();
            var project = DesignTask(client);
            var reverse = client.Designer.StepTypes.Single(t => t.Type == "NetAssemblyEnvironment").NewStep();
            ((ConfigurationSettings)reverse.RuntimeConfig)["TypeName"] = typeof(SampleSteps).FullName;
            ((ConfigurationSettings)reverse.RuntimeConfig)["MethodName"] = "Reverse";
            // The step calls SampleSteps.Reverse, loaded from the test assembly's own file.
            reverse.TypeAssemblies.AddFromPath(typeof(SampleSteps).Assembly.Location);
            reverse.InputVariables.Add("suffix");
            reverse.InputDocument.SourceStep = project.Steps.First();
            project.Steps.Add(reverse);
            var settings = TestAuthors.Settings();
            var parameters = client.Designer.ExportParameters(project);
            parameters.EndPointId = settings.EndPointId;
            // The reverse step's one input variable, suffix, gets the value !.
            parameters.Steps.Last().InputVariables.Single().Value = "!";

            var invoker = client.NewInvoker("cloudstairs", "cloudstairs");
            // Invoke checks the template XML first and the parameters XML second, each with its
            // own message.
            Assert.Equal("TaskTemplateXml not set", Assert.Throws<ApplicationException>(() => invoker.Invoke()).Message);
            invoker.TaskTemplateXml = client.Designer.Persist(project);
            Assert.Equal("ParametersXml not set", Assert.Throws<ApplicationException>(() => invoker.Invoke()).Message);
            invoker.ParametersXml = client.NewParametersEditor().ToXml(parameters);
            var debugOutput = new System.Collections.Generic.List<string>();
            BusinessEvent businessEvent = null;
            invoker.OnDebugOutput += debugOutput.Add;
            invoker.OnBusinessEvent += e => businessEvent = e;

            using (Program.Start(settings))
            {
                // Sort turns pear\napple\n into apple\npear\n; reversed character by character
                // that is \nraep\nelppa, and with the suffix ! it matches the expected string.
                Assert.Equal("\nraep\nelppa!", invoker.Invoke(true));
                Assert.Contains("sorted", debugOutput);
                // The business event data holds the sorted text and the suffix.
                Assert.Equal(new[] { "apple\npear\n", "!" }, businessEvent.EventData);

                // A call that ends early leaves no replies or handlers behind for the next one.
                var handlers = invoker.OnDebugOutput.GetInvocationList().Length;
                // This handler throws after a second, and Invoke lets that exception reach the
                // caller.
                invoker.OnBusinessEvent = e => { System.Threading.Thread.Sleep(1000); throw new InvalidOperationException("handler failed"); };
                Assert.Throws<InvalidOperationException>(() => invoker.Invoke(true));
                invoker.OnBusinessEvent = null;
                parameters.Steps.Last().InputVariables.Single().Value = "?";
                invoker.ParametersXml = client.NewParametersEditor().ToXml(parameters);
                // With ? as the suffix, the result differs only in its last character, so a stale
                // answer from the failed call would show.
                Assert.Equal("\nraep\nelppa?", invoker.Invoke(true));
                Assert.Equal(handlers, invoker.OnDebugOutput.GetInvocationList().Length);

                ((ConfigurationSettings)project.Steps.First().RuntimeConfig)["Arguments"] = "-c \"exit 3\"";
                // The first step now exits with code 3, so a fresh invoker given the re-persisted
                // template must fail with that code in its message.
                var failing = client.NewInvoker("cloudstairs", "cloudstairs");
                failing.TaskTemplateXml = client.Designer.Persist(project);
                failing.ParametersXml = invoker.ParametersXml;
                Assert.Contains("exited with code 3", Assert.Throws<ApplicationException>(() => failing.Invoke()).Message);
            }
        }

        [Fact]
        public void SigningAuthorComesFromTheUsersStoreOrBase64AndNeedsAPrivateKey()
        {
            // Adding the client certificate to the current user's personal store lets a Client be
            // built from its thumbprint alone.
            using (var store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadWrite);
                store.Add(TestAuthors.Client);
            }
            Assert.Equal(TestAuthors.Client.Thumbprint, new Client(TestAuthors.Client.Thumbprint).Signing.GetDefaultAuthor().Thumbprint);
            Assert.Equal(TestAuthors.Client.Thumbprint, new Client(TestAuthors.Pfx(TestAuthors.Client)).Signing.GetDefaultAuthor().Thumbprint);
            // A .cer holds no private key, so asking for the default author throws.
            Assert.Throws<ApplicationException>(() => new Client(TestAuthors.Cer(TestAuthors.Client)).Signing.GetDefaultAuthor());

            // The trusted authors list the endpoint's certificate from the folder first, then the
            // client's own.
            Assert.Equal(new[] { TestAuthors.EndPoint.Thumbprint, TestAuthors.Client.Thumbprint }, NewClient().TrustedAuthors.Select(a => a.Thumbprint));
        }
    }
}
