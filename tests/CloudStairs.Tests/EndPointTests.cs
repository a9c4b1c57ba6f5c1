/*
 * Tests the endpoint's message handling from request to reply. Each test builds the container
 * through TestAuthors, hands a RunTaskTemplate message to the resolved TaskRunMessageService and
 * collects the messages it produces until a result or an error arrives. Requests are signed with
 * the certificates TestAuthors makes, so the trust and tampering checks are exercised along with
 * running steps in the system, .NET assembly and VBScript environments. The last two tests resolve
 * the runtime factory and the environment catalogue directly, with no message involved.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autofac;
using CloudStairsEndPointCore.Domain.BusinessTasks.PersistenceModel;
using CloudStairsEndPointCore.Domain.Messeging;
using CloudStairsEndPointCore.Infrastructure;
using CloudStairsFramework.Domain.Runtime;
using NetAssemblyEnvironment;
using TelviVio.Domain;
using TelviVio.Domain.TaskRuntime;
using TelviVio.Infrastructure;
using TelviVio.InfrastructureServices.Environments;
using TelviVio.InfrastructureServices.MessageServices;
using Xunit;

namespace CloudStairs.Tests
{
    public class EndPointTests
    {
        /// <summary>
        /// Shell arguments that sort standard input and then write "sorted" to standard error,
        /// which the first test expects back as a TaskDebugOutput message.
        /// </summary>
        const string SortWithDebug = "-c \"sort; echo sorted 1>&2\"";

        /// <summary>
        /// Subscribes before calling ConsumeMessage so replies raised during the call are not
        /// missed. The result may be partial: collection stops as soon as done accepts the list, or
        /// after waitSeconds pass with no new message.
        /// </summary>
        static List<Message> Consume(IContainer container, Message request, Func<List<Message>, bool> done, int waitSeconds = 20)
        {
            var service = container.Resolve<TaskRunMessageService>();
            var produced = new BlockingCollection<Message>();
            service.OnMessageProduced += (s, e) => produced.Add(e.Content);
            service.ConsumeMessage(request);
            var messages = new List<Message>();
            // done is checked before each take, so with Finished the loop ends right after the
            // first TaskRunResult or TaskRunError is added. With a predicate that never accepts,
            // it ends only after a full waitSeconds of silence.
            while (!done(messages) && produced.TryTake(out var message, TimeSpan.FromSeconds(waitSeconds)))
                messages.Add(message);
            return messages;
        }

        /// <summary>
        /// Every reply is expected to be addressed to this ReplyTo value, as the first test checks
        /// on each message.
        /// </summary>
        static Message RunRequest(string payload) =>
            new Message { PayloadType = "RunTaskTemplate", ReplyTo = "reply/here", PayloadData = payload };

        /// <summary>
        /// Either a result or an error ends a run, so failing requests do not have to wait out the
        /// timeout.
        /// </summary>
        static bool Finished(List<Message> m) => m.Any(x => x.PayloadType == "TaskRunResult" || x.PayloadType == "TaskRunError");

        [Fact]
        public void SignedRunRequestIsQueuedRunsItsSysStepAndReplies()
        {
            var task = new TaskTemplate(new[] { TestAuthors.Step("s1", "SysEnvironment", "Command", "sh", "Arguments", SortWithDebug) });
            using (var container = TestAuthors.EndPointContainer(TestAuthors.Settings()))
            {
                // Sorting "pear\napple\nfig\n" line by line gives the "apple\nfig\npear\n"
                // expected as the result.
                var messages = Consume(container, RunRequest(TestAuthors.RunRequest(task, "pear\napple\nfig\n")), Finished);

                Assert.All(messages, m => Assert.Equal("reply/here", m.To));
                // A queued status is sent before the step runs, alongside its stderr line and the
                // final result.
                Assert.Contains(messages, m => m.PayloadType == "TaskRunStatus" && m.PayloadData == "queued");
                Assert.Contains(messages, m => m.PayloadType == "TaskDebugOutput" && m.PayloadData == "sorted");
                Assert.Equal("apple\nfig\npear\n", messages.Single(m => m.PayloadType == "TaskRunResult").PayloadData);
            }
        }

        [Fact]
        public void UntrustedAlteredOrRestartPendingRequestsGetTaskRunErrorAndOtherPayloadsNothing()
        {
            // Settings trust only Client. The three requests below are invoked by Stranger,
            // altered after signing, and designed by Stranger, so each must be refused.
            var task = new TaskTemplate(new[] { TestAuthors.Step("s1", "SysEnvironment", "Command", "sort") });
            var signed = TestAuthors.RunRequest(task, "b\na\n");
            var requests = new[]
            {
                TestAuthors.RunRequest(task, "b\na\n", invoker: TestAuthors.Stranger),
                signed.Replace("b\na", "c\na"),
                TestAuthors.RunRequest(task, "b\na\n", designer: TestAuthors.Stranger),
            };
            using (var container = TestAuthors.EndPointContainer(TestAuthors.Settings()))
            {
                // Finished stops at the error, so it must be the last message collected.
                foreach (var request in requests)
                    Assert.Equal("TaskRunError", Consume(container, RunRequest(request), Finished).Last().PayloadType);

                // A payload type other than RunTaskTemplate gets no reply even with a valid signed
                // payload. One second of silence is enough to show that.
                Assert.Empty(Consume(container, new Message { PayloadType = "Ping", ReplyTo = "r", PayloadData = signed }, m => false, 1));

                // Once a restart is requested, even a valid request gets exactly one message:
                // Single rules out a queued status before the error.
                container.Resolve<RuntimeState>().IsRestartRequested = true;
                var restart = Consume(container, RunRequest(signed), Finished);
                Assert.Equal("TaskRunError", restart.Single().PayloadType);
            }
        }

        [Fact]
        public void SecondStepTakesFirstStepsOutputAndNetAssemblyStepRaisesEvents()
        {
            // The assembly is shipped as base64 bytes of this test assembly, and s2 takes its
            // input from s1's output rather than from the request.
            var reverse = TestAuthors.Step("s2", "NetAssemblyEnvironment", "TypeName", typeof(SampleSteps).FullName, "MethodName", "Reverse");
            reverse.EnvironmentAssemblies.Add(Convert.ToBase64String(File.ReadAllBytes(typeof(SampleSteps).Assembly.Location)));
            reverse.InputDocument.SourceStepId = "s1";
            var task = new TaskTemplate(new[] { TestAuthors.Step("s1", "SysEnvironment", "Command", "sort"), reverse });

            using (var container = TestAuthors.EndPointContainer(TestAuthors.Settings()))
            {
                var messages = Consume(container, RunRequest(TestAuthors.RunRequest(task, "b\na\n", variable: "suffix", value: "!")), Finished);

                // Trace: sort turns "b\na\n" into "a\nb\n", Reverse turns that into "\nb\na", and
                // the suffix variable appends "!".
                Assert.Equal("\nb\na!", messages.Single(m => m.PayloadType == "TaskRunResult").PayloadData);
                Assert.Contains(messages, m => m.PayloadType == "TaskDebugOutput" && m.PayloadData == "reversing a\nb\n");
                // The event's data holds the step's input and the suffix, in the order Reverse
                // passes them.
                var businessEvent = new BusinessEventData(messages.Single(m => m.PayloadType == "TaskEvent").PayloadData);
                Assert.Equal("Reversed", businessEvent.EventName);
                Assert.Equal(new[] { "a\nb\n", "!" }, businessEvent.EventData);
            }
        }

        [Fact]
        public void VBScriptStepRunsItsProcedureInTheScriptEngine()
        {
            // Greet takes no arguments and Log takes one. The step names which procedure is
            // called.
            const string script = "Function Greet()\n    Greet = \"hello\"\nEnd Function\nSub Log(Text)\nEnd Sub";
            using (var container = TestAuthors.EndPointContainer(TestAuthors.Settings()))
            {
                // The stand-in engine off Windows runs no VBScript, so the procedure gives Empty.
                var run = Consume(container, RunRequest(TestAuthors.RunRequest(new TaskTemplate(new[] { TestAuthors.Step("s1", "VBScriptEnvironment", "Script", script, "Procedure", "Greet") }), "")), Finished);
                Assert.Equal("", run.Single(m => m.PayloadType == "TaskRunResult").PayloadData);

                // Log takes one argument and the step has no variables.
                var wrongArguments = Consume(container, RunRequest(TestAuthors.RunRequest(new TaskTemplate(new[] { TestAuthors.Step("s1", "VBScriptEnvironment", "Script", script, "Procedure", "Log") }), "")), Finished);
                // The error text from the script engine arrives as the payload of the final
                // message.
                Assert.Contains("Wrong number of arguments", wrongArguments.Last().PayloadData);
            }
        }

        [Fact]
        public void RuntimeIsImpersonatedOnlyWhenOnPremisesSettingsNameAWindowsUser()
        {
            // These on-premises settings name a Windows user and password, and only they should
            // cause impersonation.
            const string withUser = "<Settings><Setting><Name>RuntimeWindowsUserName</Name><ValueAsString>CORP\\svc</ValueAsString></Setting>"
                                  + "<Setting><Name>RuntimeWindowsUserPassword</Name><ValueAsString>secret</ValueAsString></Setting></Settings>";
            // Only the step's runtime configuration XML is used here, borrowed from the Step
            // helper.
            var config = TestAuthors.Step("s", "NetAssemblyEnvironment", "TypeName", typeof(SampleSteps).FullName, "MethodName", "Reverse").EnvironmentRuntimeConfigXml;
            using (var container = TestAuthors.EndPointContainer(TestAuthors.Settings()))
            {
                var factory = container.Resolve<IEnvironmentRuntimeFactory>();
                // Settings with no user name give the plain assembly runtime, not wrapped.
                Assert.IsType<NetAssemblyRuntime>(factory.CreateRuntime("NetAssemblyEnvironment", "<Settings />", config));

                var runtime = factory.CreateRuntime("NetAssemblyEnvironment", withUser, config);
                // The casts below show that the wrapper also exposes the debug and event producers
                // of the runtime it wraps.
                Assert.IsType<ImpersonatedEnvironmentRuntime>(runtime);
                var debug = new List<string>();
                var events = new List<BusinessEvent>();
                ((IDebugOutputProducer)runtime).OnDebugOutputProduced += debug.Add;
                ((IEventProducer)runtime).OnEventProduced += events.Add;
                var assemblies = new Dictionary<string, IEnumerable<string>> { { NetAssemblyRuntime.EnvironmentAssembliesKey, new[] { Convert.ToBase64String(File.ReadAllBytes(typeof(SampleSteps).Assembly.Location)) } } };

                // "abc" reversed is "cba", and the suffix variable "?" is appended.
                Assert.Equal("cba?", runtime.Run("abc", assemblies, new Dictionary<string, object> { { "suffix", "?" } }));
                Assert.Equal(new[] { "reversing abc" }, debug);
                Assert.Equal("Reversed", events.Single().EventName);
            }
        }

        [Fact]
        public void EnvironmentCatalogueListsFourTypesAndRefusesBlankOrUnknown()
        {
            using (var container = TestAuthors.EndPointContainer(TestAuthors.Settings()))
            {
                var catalogue = container.Resolve<IEnvironmentInstanceService>();
                // The listed names are sorted before comparing, so the catalogue's own order does
                // not matter.
                Assert.Equal(new[] { "MsSqlEnvironment", "NetAssemblyEnvironment", "SysEnvironment", "VBScriptEnvironment" }, catalogue.GetEnvironmentTypes().OrderBy(t => t));
                // A blank name and an unknown name are refused with different exception types.
                Assert.Throws<ArgumentException>(() => catalogue.GetEnvironmentFactory(" "));
                Assert.Throws<ArgumentOutOfRangeException>(() => catalogue.GetEnvironmentFactory("PowerShell"));
            }
        }
    }
}
