/*
 * Holds one step's identity, input document, environment and two lists of input variables, and
 * creates variables through an injected factory.
 */
namespace EvbeDor.Model.TaskParameters {
    using System;
    using System.Collections.Generic;

    using AlveRo.Model.TaskParameters;

    public class StepParameters {
        private Func<InputVariable> _inputVariableBuilder;

        /// <summary>
        /// Both lists exist from construction and cannot be replaced from outside, so callers add
        /// to these instances.
        /// </summary>
        public List<InputVariable> InputInitVariables { get; private set; } = new List<InputVariable>();
        public List<InputVariable> InputVariables { get; private set; } = new List<InputVariable>();

        internal StepParameters(Func<InputVariable> inputVariableBuilder) {
            _inputVariableBuilder = inputVariableBuilder;
        }

        public string StepId { get; internal set; }

        public string StepName { get; internal set; }

        public string InputDocument { get; set; }


        public string EnvironmentId { get; set; }

        /// <summary>
        /// Returns a new variable that is not attached to either list; the caller must add it.
        /// </summary>
        public InputVariable NewInputVariable() {
            return _inputVariableBuilder.Invoke();
        }
    }
}
