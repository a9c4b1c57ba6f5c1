/*
 * Loads, saves and creates task projects through a model converter and a project factory, and
 * derives a parameter skeleton from a project's steps. The StepTypes given at construction are
 * passed to the converter whenever project XML is parsed. ExportParameters builds its result from
 * the injected StepsParameters factory, and each step entry and variable comes from the factories
 * that result carries.
 */
namespace EvbeDor.Model.Designer {
    using System;
    using System.Collections.Generic;

    using EvbeDor.Model.Designer.Steps;
    using EvbeDor.Model.Designer.Types;
    using EvbeDor.Model.TaskParameters;

    public class TaskDesigner {
        private TaskModelConverter           _taskModelConverter;
        private Func<StepsParameters>        _stepsParametersFactory;
        private Func<TaskProject>            _taskProjectFactory;

        internal TaskDesigner(EnvironmentTypes stepTypes, TaskModelConverter taskModelConverter, Func<StepsParameters> stepsParametersFactory, Func<TaskProject> taskProjectFactory) {
            this._taskModelConverter = taskModelConverter;
            this._stepsParametersFactory = stepsParametersFactory;
            this._taskProjectFactory = taskProjectFactory;
            this.StepTypes = stepTypes;
        }

        
        public EvbeDor.Model.Designer.TaskProject LoadXml(string projectXml) {
            return _taskModelConverter.FromXml(projectXml, StepTypes);
        }
        public string Persist(TaskProject taskProject) {
            return _taskModelConverter.ToXml(taskProject);
        }
        /// <summary>
        /// Each step entry copies only the step's id, name and variable names. Each InputVariable's
        /// Value, the step's InputDocument and EnvironmentId, and the overall EndPointId stay
        /// unset. Step order follows taskProject.Steps: steps A then B give Steps[0] for A and
        /// Steps[1] for B.
        /// </summary>
        public EvbeDor.Model.TaskParameters.StepsParameters ExportParameters(TaskProject taskProject) {
            var stepsParameters = _stepsParametersFactory.Invoke();
            foreach (TaskStep step in taskProject.Steps) {
                // NewStepParameters only creates the entry; it joins the result at the Add below.
                var stepParameters = stepsParameters.NewStepParameters();
                stepParameters.StepId = step.Id;
                stepParameters.StepName = step.Name;
                // Declared inside the loop, so it closes over this iteration's stepParameters; the
                // variables come from that step's factory and are added in source order, init
                // variables first.
                Action<List<string>, List<AlveRo.Model.TaskParameters.InputVariable>> CloneVariables = (fromVariables, toVariables) => {
                    foreach (var variable in fromVariables) {
                        var inputVar = stepParameters.NewInputVariable();
                        inputVar.Name = variable;
                        toVariables.Add(inputVar);
                    }
                };
                CloneVariables(step.InputInitVariables, stepParameters.InputInitVariables);
                CloneVariables(step.InputVariables, stepParameters.InputVariables);
                stepsParameters.Steps.Add(stepParameters);
            }

            return stepsParameters;

        }

        public TaskProject NewProject() {
            return _taskProjectFactory.Invoke();
        }

        public EnvironmentTypes StepTypes { get; private set; }
    }
}
