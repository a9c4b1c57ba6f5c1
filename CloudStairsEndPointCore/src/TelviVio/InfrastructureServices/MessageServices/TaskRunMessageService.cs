/*
 * Runs task templates on request. A RunTaskTemplate message is checked against the restart flag,
 * verified by the signing service and queued on the task run service. A queued status is then
 * sent, and later a result or error, all to the request's ReplyTo. Other payload types are
 * ignored. IsExternal is false.
 */
using CloudStairsEndPointCore.Domain;
using CloudStairsEndPointCore.Domain.Messeging;
using CloudStairsEndPointCore.Domain.Messeging.Abstract;
using CloudStairsEndPointCore.Infrastructure;
using CloudStairsFramework.Domain.Environments;
using TelviVio.Domain;
using TelviVio.Domain.TaskRuntime;
using TaltaRio.Domain.Services;
using System;
using System.Diagnostics;

namespace TelviVio.InfrastructureServices.MessageServices
{
    class TaskRunMessageService : MessageServiceBase, IMessageService
    {
        private readonly IBusinessTaskRunService _taskRunService;
        private readonly RuntimeState _runtimeState;
        private readonly TaskCallbacksFactory _taskCallbacksFactory;

        public TaskRunMessageService(
            RuntimeState runtimeState,
            IBusinessTaskRunService taskRunService,
            XmlExportImportService exportImportService,
            TrustedXmlSigningService trustedXmlSigningService,
            TaskCallbacksFactory taskCallbacksFactory)
            : base(exportImportService, trustedXmlSigningService)
        {
            _taskRunService = taskRunService;
            _runtimeState = runtimeState;
            _taskCallbacksFactory = taskCallbacksFactory;
        }

        public void ConsumeMessage(Message requestMessage)
        {
            try
            {
                // The comparison is exact and case-sensitive. Equals is called on the literal, so
                // a null PayloadType is simply ignored.
                if (!"RunTaskTemplate".Equals(requestMessage.PayloadType))
                    return;

                // While a restart is pending no task is queued, and the requester gets a
                // TaskRunError reply.
                if (_runtimeState.IsRestartRequested)
                {
                    Trace.TraceWarning("Restart requested, run job skipped");

                    var errorMessage = new Message()
                    {
                        To = requestMessage.ReplyTo,
                        ReplyTo = "",
                        PayloadType = "TaskRunError",
                        PayloadData = "Restart requested, run job skipped"
                    };

                    RaiseOnMessageProduced(errorMessage);

                    return;
                }

                // Verification runs before anything is logged or queued. If it throws, the catch
                // below turns the exception into a TaskRunError reply.
                _trustedXmlSigningService.VerifyXml(requestMessage.PayloadData);

                Trace.TraceInformation(
                    "Consuming message started - type: {0}, payload: {1}",
                    requestMessage.PayloadType,
                    requestMessage.PayloadData);

                // The callbacks send debug output and events to the same ReplyTo through this
                // service's own event.
                var taskCallbacks = _taskCallbacksFactory
                    .CreateCallbacks(RaiseOnMessageProduced, requestMessage.ReplyTo);

                Trace.TraceInformation("FLOW:_taskRunService.Queue...");
                var taskDone = _taskRunService
                    .Queue(requestMessage.PayloadData, taskCallbacks);

                // The queued status is sent only after Queue returns, so a Queue failure produces
                // an error reply and no queued status.
                var queuedMessage = new Message()
                {
                    To = requestMessage.ReplyTo,
                    From = "",
                    ReplyTo = "",
                    PayloadType = "TaskRunStatus",
                    PayloadData = "queued"
                };

                Trace.TraceInformation("FLOW:RaiseOnMessageProduced...");
                RaiseOnMessageProduced(queuedMessage);

                Trace.TraceInformation("FLOW:taskDone.ContinueWith...");
                // The continuation runs when the task finishes, after ConsumeMessage may already
                // have returned, so the catch below does not cover it.
                taskDone.ContinueWith((t) =>
                {
                    Message resultMsg;

                    if (t.IsFaulted)
                    {
                        Trace.TraceError("ReplyTo:" + requestMessage.ReplyTo + ", Error:" + t.Exception.ToString());
                        // A fault reply carries the first inner exception's message, falling back
                        // to the full aggregate text. For example, a task failing with
                        // InvalidOperationException sends only that exception's message.
                        resultMsg = new Message()
                        {
                            To = requestMessage.ReplyTo,
                            ReplyTo = "",
                            PayloadType = "TaskRunError",
                            PayloadData = t.Exception?.InnerException?.Message ?? t.Exception.ToString()
                        };
                    }
                    else
                    {
                        // The task's string result becomes the TaskRunResult payload unchanged.
                        resultMsg = new Message()
                        {
                            To = requestMessage.ReplyTo,
                            ReplyTo = "",
                            PayloadType = "TaskRunResult",
                            PayloadData = t.Result
                        };
                    }

                    RaiseOnMessageProduced(resultMsg);

                });
            }
            catch (Exception ex)
            {
                Trace.TraceError("ReplyTo:" + requestMessage.ReplyTo + ", Error:" + ex.ToString());

                // Synchronous failures send the full text of the inner exception, stack trace
                // included, or of the exception itself when there is no inner one.
                var errorMessage = new Message()
                {
                    To = requestMessage.ReplyTo,
                    ReplyTo = "",
                    PayloadType = "TaskRunError",
                    PayloadData = (ex.InnerException ?? ex).ToString()
                };

                RaiseOnMessageProduced(errorMessage);
            }
        }


        public bool IsExternal
        {
            get { return false; }
        }
    }
}
