/*
 * Sends a task run to a remote endpoint over messaging and waits for its result. Invoke builds a
 * TaskRunTemplate from TaskTemplateXml and ParametersXml, initializes and validates it, and
 * exports it as signed XML. It sends that XML to the run path of the endpoint named in the
 * parameters, with a reply path made new for each call. Replies arrive through the message
 * service's event and go into a bounded queue kept on the instance. They are read on the calling
 * thread, which raises the public callbacks and returns the result payload. TaskTemplateXml and
 * ParametersXml must be set before Invoke, and User and Password are passed to the messaging
 * connection.
 */
using System;
using System.Collections.Generic;
using CloudStairsEndPointCore.Domain.Messeging;
using CloudStairsEndPointCore.Infrastructure;
using CloudStairsMessaging.InfrastructureServices.MessagingTransportService;
using TelviVio.InfrastructureServices.MessageServices;
using TelviVio.InfrastructureServices.Settings;
using System.Collections.Concurrent;
using CloudStairsEndPointCore.Domain.BusinessTasks.Template;
using System.Text;
using TaltaRio.Domain.Services;
using CloudStairsEndPointTrustedStore.Repositories;
using CloudStairsEndPointCore.Domain;
using CloudStairsMessaging.InfrastructureServices.Messaging;
using TelviVio.Domain.TaskRuntime;
using CloudStairsFramework.Domain.Runtime;

namespace SoltaRo.Invocation
{
    public class Invoker
    {                
                                        
        /// <summary>
        /// Raised from inside Invoke on the caller's thread: OnTaskQueued when the endpoint reports
        /// queued, OnDebugOutput for each debug message and OnBusinessEvent for each task event.
        /// </summary>
        public Action OnTaskQueued;
        public Action<string> OnDebugOutput;
        public Action<BusinessEvent> OnBusinessEvent;

        private readonly SharedSettings _sharedSettings;
        private readonly Func<ITransportService, string, RemoteHubMessageService> _externalTransportMessageServiceFactory;
        private readonly MessagingTransportServiceSimpleFactory _messagingTransportServiceFactory;
        private readonly Func<Message> _messageFactory;
        private readonly XmlExportImportService _exportImportService;
        private readonly TrustedXmlSigningService _trustedXmlSigningService;

        public string ParametersXml { get; set; }
        public string TaskTemplateXml { get; set; }

        /// <summary>
        /// Shared by every call on this instance. With capacity 100, the event handler's Add blocks
        /// while 100 replies wait unread.
        /// </summary>
        BlockingCollection<Message> _messageQueue = new BlockingCollection<Message>(100);

        /// <summary>
        /// The handler that gathers debug output for the console, kept so the next call can
        /// remove it.
        /// </summary>
        Action<string> _debugOutputToStdOutHandler;

        internal Invoker(SharedSettings sharedSettings, Func<ITransportService, string, RemoteHubMessageService> externalTransportServiceFactory, MessagingTransportServiceSimpleFactory mqttTransportServiceFactory, XmlExportImportService exportImportService, TrustedXmlSigningService trustedXmlSigningService, Func<Message> messageFactory)
        {
            _sharedSettings = sharedSettings;
            _messageFactory = messageFactory;
            _externalTransportMessageServiceFactory = externalTransportServiceFactory;
            _messagingTransportServiceFactory = mqttTransportServiceFactory;
            _exportImportService = exportImportService;
            _trustedXmlSigningService = trustedXmlSigningService;
        }

        public string User { get; set; }

        public string Password { get; set; }

        /// <summary>
        /// Returns the TaskRunResult payload. Throws ApplicationException when a property is unset,
        /// the task is not queued or the endpoint reports an error, and TimeoutException when
        /// replies stop. With debugOutputToStdOut, the gathered debug output is printed before
        /// returning.
        /// </summary>
        public string Invoke(bool debugOutputToStdOut = false, string parentContext = null)
        {
            TaskRunTemplate taskRunTemplate = new TaskRunTemplate();
            StringBuilder debugOutputSb = new StringBuilder();

            // The previous call's handler is removed, so each buffer gathers only its own call's
            // output.
            OnDebugOutput -= _debugOutputToStdOutHandler;
            if (debugOutputToStdOut == true)
            {
                OnDebugOutput += _debugOutputToStdOutHandler = text =>
                {
                    debugOutputSb.AppendLine(text);
                };
            }

            // Both XML properties must be set before anything is built or sent.
            if (string.IsNullOrWhiteSpace(TaskTemplateXml))
            {
                throw new ApplicationException("TaskTemplateXml not set");
            }

            if (string.IsNullOrWhiteSpace(ParametersXml))
            {
                throw new ApplicationException("ParametersXml not set");
            }

            taskRunTemplate.TaskTemplateXml = TaskTemplateXml;
            taskRunTemplate.TaskParametersXml = ParametersXml;

            // Initialize must run before TrustedTaskParameters is read; the parameters'
            // PrimaryEndPointId then addresses both the request and the reply path.
            taskRunTemplate.Initialize(_trustedXmlSigningService, _exportImportService);

            string endPointId = taskRunTemplate.TrustedTaskParameters.ToObjectModel().PrimaryEndPointId;

            string modelXml = _exportImportService.ExportToXml(taskRunTemplate, _trustedXmlSigningService);

            TaskRunTemplateValidator validator = new TaskRunTemplateValidator();
            // Validation runs after export but before any connection is opened, so an invalid
            // template throws without sending anything.
            validator.Validate(taskRunTemplate).RaiseIfNotOk();

            Message invokeMessage = _messageFactory();

            invokeMessage.PayloadType = _sharedSettings.RunTaskTemplatePayloadType;
            invokeMessage.PayloadData = modelXml;

            invokeMessage.To = _sharedSettings.GetInvokeRunTaskPath(endPointId);
            invokeMessage.From = Environment.UserDomainName + @"\" + Environment.UserName;
            // The reply path carries a new GUID in N format, so each call listens on its own reply
            // path.
            invokeMessage.ReplyTo = _sharedSettings.GetInvokeOutputPath(endPointId, "CloudStairsInvoker-" + Environment.MachineName, "csi-" + Guid.NewGuid().ToString("N"));

            string clientName = "client-" + Guid.NewGuid().ToString("N");

            // The using block disposes the transport on every exit, whether the result returns or
            // an exception is thrown.
            using (var externalTransportService = _messagingTransportServiceFactory(new MessagingConnectionInfo("messaging.example", 5671, clientName, User, Password, TrustedCertificates.Certificates, false, null)))
            {
                var messageService = _externalTransportMessageServiceFactory(externalTransportService, invokeMessage.ReplyTo);

                // The handler only traces and enqueues each reply; the loops below interpret the
                // replies on Invoke's thread.
                messageService.OnMessageProduced += (s, e) =>
                {
                    System.Diagnostics.Trace.TraceInformation(e.Content.PayloadType + " - " + e.Content.PayloadData);

                    _messageQueue.Add(e.Content);
                };

                // Replies left from an earlier call that ended with an exception are dropped, so
                // they are not read as this call's.
                while (_messageQueue.TryTake(out _)) { }

                // Sending only after attaching the handler and clearing the queue means an early
                // reply to this call is neither missed nor thrown away.
                messageService.ConsumeMessage(invokeMessage);

                // Placeholder result. The TaskRunResult case swaps it for a closure returning that
                // payload, which is read only after the debug drain below.
                Func<string> task = () =>
                {
                    throw new ApplicationException("Remote Task Result not set");
                };

                bool done = false;
                // The first reply must come within 5 s (5000 ms); once queued, the wait becomes 30
                // * 60 = 1800 s. Each TryTake restarts the wait, so this limits the gap between
                // replies, not the whole run.
                int timeoutSeconds = 5;
                List<Message> messagesProcessed = new List<Message>();

                while (done == false)
                {
                    Message message = null;

                    if (_messageQueue.TryTake(out message, timeoutSeconds * 1000) == false)
                    {
                        throw new TimeoutException("Task timeout");
                    }

                    messagesProcessed.Add(message);

                    switch (message.PayloadType)
                    {
                        case "TaskRunStatus":
                            // Any status other than queued ends the call with an exception.
                            if ("queued" == message.PayloadData)
                            {
                                OnTaskQueued?.Invoke();
                                timeoutSeconds = 30 * 60;
                            }
                            else
                            {
                                throw new ApplicationException("Task not queued");
                            }
                            break;
                        case "TaskRunResult":
                            var resultData = message.PayloadData;
                            task = () =>
                            {
                                return resultData;
                            };
                            // Setting done is the only normal way out of the loop; every other
                            // exit is an exception.
                            done = true;
                            break;
                        case "TaskRunError":
                            throw new ApplicationException(message.PayloadData);
                        case "TaskDebugOutput":
                            OnDebugOutput?.Invoke(message.PayloadData);
                            break;
                        case "TaskEvent":
                            OnBusinessEvent?.Invoke(new BusinessEventData(message.PayloadData).ToBusinessEvent());
                            break;
                        // Unknown payload types are traced and the wait continues.
                        default:
                            System.Diagnostics.Trace.TraceWarning("Unknown payload type: " + message.PayloadType);
                            break;
                    }
                }

                // After the result, messages already queued are taken without waiting, and debug
                // output among them is still raised. Other types are dropped, and anything
                // arriving later is cleared at the start of the next call.
                while (true)
                {
                    Message message = null;

                    if (_messageQueue.TryTake(out message) == false)
                    {
                        break;
                    }

                    if (message.PayloadType.Equals("TaskDebugOutput"))
                    {
                        OnDebugOutput?.Invoke(message.PayloadData);
                    }
                }

                string output = task();

                // Printed after the drain, so the buffer includes debug output that arrived
                // alongside the result.
                if (debugOutputToStdOut == true)
                {
                    Console.WriteLine(debugOutputSb.ToString());
                    Console.WriteLine("--------------");
                }

                return output;
            }
        }
    }
}
