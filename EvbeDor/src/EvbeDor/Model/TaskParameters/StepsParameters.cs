/*
 * Collects the parameter entries of a task's steps together with one endpoint id for the whole
 * set.
 */
namespace EvbeDor.Model.TaskParameters {
    using System;
    using System.Collections.Generic;

    public class StepsParameters {
        private Func<StepParameters> _stepParametersFactory;

        public List<StepParameters> Steps { get; private set; } = new List<StepParameters>();

        internal StepsParameters(Func<StepParameters> stepParametersFactory) {
            _stepParametersFactory = stepParametersFactory;
        }

        public string EndPointId { get; set; }

        /// <summary>
        /// Creates a step entry without adding it; callers add it to Steps.
        /// </summary>
        public StepParameters NewStepParameters() {
            return _stepParametersFactory.Invoke();
        }
    }
}
