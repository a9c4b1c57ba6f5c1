/*
 * Queue reads and checks a signed run request on the caller's thread, then chains its execution
 * onto the previous request so requests run one at a time, in arrival order, on the thread pool.
 * Run turns the trusted task template and parameters into object models. For each step it builds a
 * runtime, attaches the caller's debug and event callbacks, and passes in the input document,
 * deployment configs and variables. It keeps each step's output by step id, so later steps can use
 * it as input.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CloudStairsEndPointCore.Domain;
using CloudStairsEndPointCore.Domain.BusinessTasks.PersistenceModel.TaskParameters;
using CloudStairsEndPointCore.Domain.BusinessTasks.Template;
using CloudStairsEndPointCore.Infrastructure;
using CloudStairsFramework.Domain.Runtime;
using NetAssemblyEnvironment;
using TaltaRio.Domain.Services;
using TelviVio.Domain;
using TelviVio.Infrastructure;

namespace TelviVio.InfrastructureServices
{
    /// <summary>
    /// Runs queued tasks one after another. Each step runs in a runtime of its environment type,
    /// with the on-premises settings of its local environment; a step whose input document names a
    /// source step gets that step's output. The task completes with the last step's result.
    /// </summary>
    class BusinessTaskRunService : IBusinessTaskRunService
    {
        private readonly IEnvironmentRuntimeFactory _runtimeFactory;
        private readonly XmlExportImportService _exportImportService;
        private readonly TrustedXmlSigningService _trustedXmlSigningService;
        private readonly LocalEnvironments _localEnvironments;
        /// <summary>
        /// _lastTask is the tail of the chain. The lock makes reading and replacing it one step, so
        /// two concurrent calls cannot both continue from the same task and run in parallel.
        /// </summary>
        private readonly object _queueLock = new object();
        private Task _lastTask = Task.CompletedTask;

        public BusinessTaskRunService(IEnvironmentRuntimeFactory runtimeFactory, XmlExportImportService exportImportService, TrustedXmlSigningService trustedXmlSigningService, LocalEnvironments localEnvironments)
        {
            _runtimeFactory = runtimeFactory;
            _exportImportService = exportImportService;
            _trustedXmlSigningService = trustedXmlSigningService;
            _localEnvironments = localEnvironments;
        }

        /// <summary>
        /// The request is verified and read before it is queued, so an untrusted one throws here.
        /// </summary>
        public Task<string> Queue(string taskRunTemplateXml, TaskRunCallbacks callbacks)
        {
            var taskRunTemplate = _exportImportService.ImportFromXml<TaskRunTemplate>(taskRunTemplateXml, _trustedXmlSigningService);
            taskRunTemplate.Initialize(_trustedXmlSigningService, _exportImportService);
            lock (_queueLock)
            {
                // ContinueWith without options runs even when the previous run faulted, so one
                // failing request does not block later ones. The returned task carries this run's
                // own result or exception.
                var run = _lastTask.ContinueWith(_ => Run(taskRunTemplate, callbacks), TaskScheduler.Default);
                _lastTask = run;
                return run;
            }
        }

        private string Run(TaskRunTemplate taskRunTemplate, TaskRunCallbacks callbacks)
        {
            var taskTemplate = taskRunTemplate.TrustedTaskTemplate.ToObjectModel();
            var parameters = taskRunTemplate.TrustedTaskParameters.ToObjectModel();
            var outputs = new Dictionary<string, string>();
            string result = null;

            foreach (var step in taskTemplate.Steps)
            {
                // A step without a parameters entry falls back to an empty template instead of
                // failing the lookup.
                var stepParameters = parameters.StepParameters.FirstOrDefault(p => p.StepId == step.StepId) ?? new StepParametersTemplate();
                var runtime = _runtimeFactory.CreateRuntime(step.EnvironmentType, _localEnvironments.GetOnPremisesSettings(stepParameters.EnvironmentId), step.EnvironmentRuntimeConfigXml);
                if (runtime is IDebugOutputProducer debugOutputProducer)
                    debugOutputProducer.OnDebugOutputProduced += callbacks.OnDebugOutputCallback;
                if (runtime is IEventProducer eventProducer)
                    eventProducer.OnEventProduced += callbacks.OnEventCallback;

                var sourceStepId = step.InputDocument?.SourceStepId;
                // A named source step must appear earlier in Steps, because the dictionary only
                // holds outputs of steps already run. Otherwise the indexer throws
                // KeyNotFoundException and the whole run fails.
                var inputDocument = string.IsNullOrWhiteSpace(sourceStepId) ? stepParameters.InputDocument : outputs[sourceStepId];

                // Items are grouped by type. For example, items (A, x), (A, y) and (B, z) become A
                // → [x, y] and B → [z]. A step with no input document gets an empty dictionary.
                var deploymentConfigs = (step.InputDocument?.DeploymentItems ?? new List<CloudStairsEndPointCore.Domain.BusinessTasks.PersistenceModel.DeploymentItem>())
                    .GroupBy(i => i.DeploymentType)
                    .ToDictionary(g => g.Key, g => g.Select(i => i.DeploymentConfigXml));
                // Set after grouping, so this entry replaces any deployment group that uses the
                // same key. A step with no environment assemblies gets an empty list rather than
                // null.
                deploymentConfigs[NetAssemblyRuntime.EnvironmentAssembliesKey] = step.EnvironmentAssemblies ?? new List<string>();

                // Variable names within a step must be unique, since ToDictionary throws on a
                // duplicate key.
                result = runtime.Run(inputDocument, deploymentConfigs,
                    stepParameters.InputVariables.ToDictionary(v => v.Name, v => v.Value),
                    stepParameters.InputInitVariables.ToDictionary(v => v.Name, v => v.Value));
                outputs[step.StepId] = result;
            }
            // The last step's output, or null when the template has no steps.
            return result;
        }
    }
}
