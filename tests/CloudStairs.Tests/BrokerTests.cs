/*
 * Sends a signed run-task request to a running endpoint through the message broker and checks the
 * replies. RoundTrip starts the endpoint program with the test settings and opens its own
 * transport with a random client id. It publishes the request on the endpoint's run-task path and
 * collects replies from a reply path made unique per call. It returns once a TaskRunResult or
 * TaskRunError has arrived, or when 20 seconds pass with no message.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using CloudStairsEndPoint;
using CloudStairsEndPointCore.Domain.BusinessTasks.PersistenceModel;
using CloudStairsEndPointCore.Domain.Messeging;
using CloudStairsEndPointTrustedStore.Repositories;
using CloudStairsMessaging.InfrastructureServices.Messaging;
using CloudStairsMessaging.InfrastructureServices.MessagingTransportService;
using TaltaRio.Domain.Services;
using TelviVio.InfrastructureServices;
using TelviVio.InfrastructureServices.MessageServices;
using TelviVio.InfrastructureServices.Settings;
using Xunit;

namespace CloudStairs.Tests
{
    /// <summary>
    /// Through the Mosquitto broker that broker/start.sh runs on this machine.
    /// </summary>
    public class BrokerTests
    {
        static List<Message> RoundTrip(string request)
        {
            var settings = TestAuthors.Settings();
            var shared = new SharedSettings();
            using (Program.Start(settings))
            using (var transport = new MessagingTransportService(new MessagingConnectionInfo("messaging.example", 5671, "test-" + Guid.NewGuid().ToString("N"), "cloudstairs", "cloudstairs", TrustedCertificates.Certificates, true, null)))
            {
                var replyTo = shared.GetInvokeOutputPath(settings.EndPointId, "tests", Guid.NewGuid().ToString("N"));
                var replies = new RemoteHubMessageService(transport, new XmlExportImportService(new XmlSerializerService()), TestAuthors.Signing(TestAuthors.Client, TestAuthors.EndPoint), replyTo);
                var received = new BlockingCollection<Message>();
                // The handler is attached before the request is sent, so no early reply is missed.
                replies.OnMessageProduced += (s, e) => received.Add(e.Content);
                replies.ConsumeMessage(new Message { To = shared.GetInvokeRunTaskPath(settings.EndPointId), ReplyTo = replyTo, PayloadType = shared.RunTaskTemplatePayloadType, PayloadData = request });

                var messages = new List<Message>();
                // A missing result therefore ends the loop with a shorter list and a failed
                // assertion rather than a hung test.
                while (!messages.Any(m => m.PayloadType == "TaskRunResult" || m.PayloadType == "TaskRunError") && received.TryTake(out var message, TimeSpan.FromSeconds(20)))
                    messages.Add(message);
                return messages;
            }
        }

        [Fact]
        public void RunRequestPublishedOnTheEndPointsTopicIsAnsweredOnTheReplyTopic()
        {
            // sort reads the request's input from stdin, and the echo to stderr should come back
            // as a TaskDebugOutput message.
            var task = new TaskTemplate(new[] { TestAuthors.Step("s1", "SysEnvironment", "Command", "sh", "Arguments", "-c \"sort; echo sorted 1>&2\"") });
            var messages = RoundTrip(TestAuthors.RunRequest(task, "pear\napple\n"));

            Assert.Equal("queued", messages.Single(m => m.PayloadType == "TaskRunStatus").PayloadData);
            Assert.Contains(messages, m => m.PayloadType == "TaskDebugOutput" && m.PayloadData == "sorted");
            // The last message is the result, holding the sorted input.
            Assert.Equal("apple\npear\n", messages.Last().PayloadData);
        }

        [Fact]
        public void TaskSignedByAnUntrustedAuthorComesBackAsTaskRunError()
        {
            var task = new TaskTemplate(new[] { TestAuthors.Step("s1", "SysEnvironment", "Command", "sort") });
            // This is the same kind of request, but designed by an author the endpoint does not
            // trust.
            var messages = RoundTrip(TestAuthors.RunRequest(task, "b\na\n", designer: TestAuthors.Stranger));

            Assert.Equal("TaskRunError", messages.Last().PayloadType);
        }
    }
}
