/*
 * Converts between the in-memory step parameters and their persistence templates, and between
 * those templates and XML. The XML step uses the export/import service, with the signing service
 * passed on every call. FromXml imports the template, rebuilds each step and its variables through
 * the injected factories, and settles a single endpoint for the whole set. ToXml goes the other
 * way through ToPersistenceModel.
 */
namespace EvbeDor.Model.TaskParameters {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using EvbeDor.Model.TaskParameters;
    using CloudStairsEndPointCore.Domain;
    using CloudStairsEndPointCore.Domain.BusinessTasks.PersistenceModel.TaskParameters;
    using TaltaRio.Domain.Services;
    using AlveRo.Model.TaskParameters;



    internal class TaskParametersConverter {
        private Func<StepsParameters>                  _stepsParametersFactory;
        private Func<StepsParametersTemplate>          _stepsParametersTemplateFactory;
        private Func<StepParametersTemplate>           _stepParametersTemplateFactory;
        private Func<StepInputVariableTemplate>        _stepInputVariableTemplateFactory;
        private XmlExportImportService                 _xmlExportImportService;
        private TrustedXmlSigningService               _trustedXmlSigningService;
        
        public TaskParametersConverter(Func<StepsParameters> stepsParametersFactory, Func<StepsParametersTemplate> stepsParametersTemplateFactory, Func<StepParametersTemplate> stepParametersTemplateFactory, Func<StepInputVariableTemplate> stepInputVariableTemplateFactory, XmlExportImportService xmlExportImportService, TrustedXmlSigningService trustedXmlSigningService) {
            this._stepsParametersFactory        = stepsParametersFactory;
            this._stepParametersTemplateFactory = stepParametersTemplateFactory;
            this._stepsParametersTemplateFactory = stepsParametersTemplateFactory;
            this._stepInputVariableTemplateFactory = stepInputVariableTemplateFactory;
            this._xmlExportImportService        = xmlExportImportService;
            this._trustedXmlSigningService      = trustedXmlSigningService;
        }

        public StepsParameters FromXml(string parametersXml) {
            // The import receives the signing service alongside the XML text, just as ExportToXml
            // in ToXml receives the same service.
            StepsParametersTemplate loadedParameters = _xmlExportImportService.ImportFromXml<StepsParametersTemplate>(parametersXml, _trustedXmlSigningService);
            StepsParameters steps = _stepsParametersFactory.Invoke();
            // Gathers each step's own EndPointId in step order, so the single endpoint for the set
            // can be decided after the loop.
            var endPointIdList = new List<string>();
            foreach (StepParametersTemplate stepParameters in loadedParameters.StepParameters) {
                StepParameters step = steps.NewStepParameters();
                endPointIdList.Add(stepParameters.EndPointId);
                step.StepId = stepParameters.StepId;
                step.StepName = stepParameters.StepName;
                step.InputDocument = stepParameters.InputDocument;
                step.EnvironmentId = stepParameters.EnvironmentId;
                // Closes over this iteration's step, so each variable is built by that step's
                // factory, with Name and Value taken from the template in list order.
                Action<List<StepInputVariableTemplate>, List<InputVariable>> CloneVariableTemplate = (fromList, toList) => {
                    foreach (var item in fromList) {
                        var variable = step.NewInputVariable();
                        variable.Name = item.Name;
                        variable.Value = item.Value;
                        toList.Add(variable);
                    }
                };

                CloneVariableTemplate(stepParameters.InputVariables, step.InputVariables);
                CloneVariableTemplate(stepParameters.InputInitVariables, step.InputInitVariables);

                steps.Steps.Add(step);
            }
            // With no steps the template's PrimaryEndPointId is used: an empty step list with
            // PrimaryEndPointId "e1" gives EndPointId "e1".
            if (endPointIdList.Count() == 0) {
                steps.EndPointId = loadedParameters.PrimaryEndPointId;
                return steps;
            }
            // All steps must agree on one endpoint. Ids "e1","e1" pass, while "e1","e2", or "e1"
            // and null, count as two distinct values and throw.
            if (endPointIdList.Distinct().Count() > 1) {
                throw new ApplicationException("Distributed execution is not supported yet");
            }
            // Once steps exist, their shared id is used even if it differs from the template's
            // PrimaryEndPointId.
            steps.EndPointId = endPointIdList.First();
            
            return steps;
        }

        public string ToXml(StepsParameters stepsParameters) {
            StepsParametersTemplate stepsTemplate = ToPersistenceModel(stepsParameters);
            return _xmlExportImportService.ExportToXml<StepsParametersTemplate>(stepsTemplate, _trustedXmlSigningService);
        }
        /// <summary>
        /// Every step template gets the set-wide EndPointId, which is also stored as
        /// PrimaryEndPointId. Under FromXml's endpoint rules, this template therefore yields the
        /// same EndPointId, e.g. "e1" gives "e1" whether the step list is empty or not.
        /// </summary>
        public StepsParametersTemplate ToPersistenceModel(StepsParameters stepsParameters) {
            
            StepsParametersTemplate stepsParametersTemplate = _stepsParametersTemplateFactory.Invoke();
            stepsParametersTemplate.PrimaryEndPointId = stepsParameters.EndPointId;
            foreach (StepParameters step in stepsParameters.Steps) {
                StepParametersTemplate stepParameters = _stepParametersTemplateFactory.Invoke();
                stepParameters.InputDocument = step.InputDocument;
                stepParameters.EnvironmentId = step.EnvironmentId;
                stepParameters.EndPointId = stepsParameters.EndPointId;
                stepParameters.StepName = step.StepName;
                stepParameters.StepId = step.StepId;
                // Builds each variable template from the injected factory, copies Name and Value
                // into it and keeps the list order.
                Action<List<InputVariable>, List<StepInputVariableTemplate>> CloneVariableTemplate = (fromList, toList) => {
                    foreach (var item in fromList) {
                        var variable = _stepInputVariableTemplateFactory.Invoke();
                        variable.Name = item.Name;
                        variable.Value = item.Value;
                        toList.Add(variable);
                    }
                };

                CloneVariableTemplate(step.InputVariables, stepParameters.InputVariables);
                CloneVariableTemplate(step.InputInitVariables, stepParameters.InputInitVariables);

                stepsParametersTemplate.StepParameters.Add(stepParameters);
            }
            return stepsParametersTemplate;
        }
    }
}
