/*
 * Converts task projects between the designer model and the persisted TaskTemplate, and between
 * TaskTemplate and signed XML. Saving maps each step and its deployment items into persistence
 * records, then exports the template through the XML service with the trusted signing service.
 * Loading imports the XML through the same two services, then rebuilds the project. Steps are
 * created from the matching environment type and filled from the records, and source-step links
 * are resolved by id only after every step exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CloudStairsEndPointCore.Domain;
using CloudStairsEndPointCore.Domain.BusinessTasks.PersistenceModel;
using TaltaRio.Domain.Services;

namespace EvbeDor.Model.Designer
{
    class TaskModelConverter
    {

        private Func<TaskTemplate> _taskTemplateFactory;

        private Func<TaskProject> _taskProjectFactory;

        private XmlExportImportService _xmlExportImportService;

        private TrustedXmlSigningService _trustedXmlSigningService;

        public TaskModelConverter(Func<TaskTemplate> taskTemplateFactory, Func<TaskProject> taskProjectFactory, XmlExportImportService xmlExportImportService, TrustedXmlSigningService trustedXmlSigningService)
        {
            _taskTemplateFactory = taskTemplateFactory;
            _taskProjectFactory = taskProjectFactory;
            _xmlExportImportService = xmlExportImportService;
            _trustedXmlSigningService = trustedXmlSigningService;
        }

        public string ToXml(TaskProject taskProject)
        {
            TaskTemplate template = ToPersistenceModel(taskProject);

            return _xmlExportImportService.ExportToXml(template, _trustedXmlSigningService);
        }

        public TaskTemplate ToPersistenceModel(TaskProject taskProject)
        {
            return new TaskTemplate
            {
                Description = taskProject.Description,
                TaskTemplateId = taskProject.Id,
                Steps = taskProject.Steps.Select(s =>
                {
                    return ToStepRuntimeTemplate(s);
                }).ToList(),
            };
        }

        public TaskProject FromXml(string projectXml, Model.Designer.Types.EnvironmentTypes stepTypes)
        {
            TaskTemplate template = _xmlExportImportService.ImportFromXml<TaskTemplate>(projectXml, _trustedXmlSigningService);

            return ToDesignModel(template, stepTypes);
        }

        /// <summary>
        /// Every lookup here uses First, so it throws InvalidOperationException in three cases: a
        /// step's environment type is not in stepTypes, a deployment type is not offered by the
        /// step's input document, or a SourceStepId matches no step id. With duplicate ids the
        /// earliest step wins.
        /// </summary>
        public TaskProject ToDesignModel(TaskTemplate persistenceModel, Model.Designer.Types.EnvironmentTypes stepTypes)
        {
            TaskProject result = _taskProjectFactory();
            result.Description = persistenceModel.Description;
            result.Id = persistenceModel.TaskTemplateId;

            // Create all steps first
            foreach (var persistedStep in persistenceModel.Steps)
            {
                // Each Where(...).First() enumerates stepTypes afresh and takes the first type
                // whose name equals the persisted EnvironmentType.
                Model.Designer.Steps.TaskStep createdStep = stepTypes.Where(t => t.Type == persistedStep.EnvironmentType).First().NewStep();
                createdStep.Description = persistedStep.Description;
                createdStep.Id = persistedStep.StepId;
                createdStep.Name = persistedStep.Name;

                // Clearing first makes the step hold exactly the persisted assemblies, whatever
                // the new step started with.
                createdStep.TypeAssemblies.Files.Clear();

                createdStep.TypeAssemblies.Files.AddRange(persistedStep.EnvironmentAssemblies);
                // Reading RuntimeConfig creates the step's builder on first access; FromXml then
                // loads the persisted settings into it.
                createdStep.RuntimeConfig.FromXml(persistedStep.EnvironmentRuntimeConfigXml);

                createdStep.InputVariables.Clear();
                createdStep.InputVariables.AddRange(persistedStep.InputVariables);
                createdStep.InputInitVariables.AddRange(persistedStep.InputInitVariables);

                foreach (var persistedItem in persistedStep.InputDocument.DeploymentItems)
                {
                    // Item types come from the step's own input document, so a deployment type is
                    // found only if that step's environment offers it.
                    var itemType = createdStep.InputDocument.DeploymentItemTypes.Where(t => t.Type == persistedItem.DeploymentType).First();

                    Model.Designer.Deployments.Items.DeploymentItem createdItem = itemType.NewItem();
                    createdItem.Name = persistedItem.Name;
                    createdItem.Description = persistedItem.Description;
                    createdItem.Config.FromXml(persistedItem.DeploymentConfigXml);

                    createdStep.InputDocument.DeploymentItems.Add(createdItem);
                }

                result.Steps.Add(createdStep);
            }

            // Update source steps second
            foreach (var persistedStep in persistenceModel.Steps)
            {
                // A second pass is needed because a source step may come later in the list. For
                // steps A then B, where A's SourceStepId is B's id, B does not exist yet when A is
                // built; here A.InputDocument.SourceStep is set to B.
                if (!string.IsNullOrWhiteSpace(persistedStep.InputDocument.SourceStepId))
                {
                    var createdStep = result.Steps.Where(s => s.Id == persistedStep.StepId).First();
                    var createdSourceStep = result.Steps.Where(s => s.Id == persistedStep.InputDocument.SourceStepId).First();

                    createdStep.InputDocument.SourceStep = createdSourceStep;
                }
            }

            return result;
        }

        /// <summary>
        /// Builds one persisted step. The assembly and variable lists are copied into new lists, so
        /// later edits to the design step do not change the record.
        /// </summary>
        private StepRuntimeTemplate ToStepRuntimeTemplate(Model.Designer.Steps.TaskStep taskStep)
        {
            StepRuntimeTemplate result = new StepRuntimeTemplate();
            result.EnvironmentRuntimeConfigXml = taskStep.RuntimeConfig.ToXml();
            result.EnvironmentType = taskStep.Type;
            result.EnvironmentAssemblies = new List<string>(taskStep.TypeAssemblies.Files);
            result.Name = taskStep.Name;
            result.StepId = taskStep.Id;
            result.Description = taskStep.Description;

            result.InputVariables = new List<string>(taskStep.InputVariables);
            result.InputInitVariables = new List<string>(taskStep.InputInitVariables);

            // Without an input document, the record's InputDocument is left unset. Otherwise
            // SourceStepId is the source step's id, or null when there is none, and each
            // deployment item is saved as its type, name, description and config XML.
            if (taskStep.InputDocument != null)
            {
                result.InputDocument = new CloudStairsEndPointCore.Domain.BusinessTasks.PersistenceModel.InputDocument();
                result.InputDocument.SourceStepId = taskStep.InputDocument.SourceStep?.Id;
                result.InputDocument.DeploymentItems = new List<CloudStairsEndPointCore.Domain.BusinessTasks.PersistenceModel.DeploymentItem>();
                foreach (var item in taskStep.InputDocument.DeploymentItems)
                {
                    result.InputDocument.DeploymentItems.Add(new CloudStairsEndPointCore.Domain.BusinessTasks.PersistenceModel.DeploymentItem
                    {
                        DeploymentConfigXml = item.Config.ToXml(),
                        DeploymentType = item.Type,
                        Description = item.Description,
                        Name = item.Name
                    });
                }
            }

            return result;
        }
    }
}
