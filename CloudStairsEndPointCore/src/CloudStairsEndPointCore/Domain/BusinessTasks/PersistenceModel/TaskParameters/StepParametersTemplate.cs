/*
 * Holds the parameters chosen for one step: step and environment identifiers, the target endpoint,
 * an input document string and two lists of named input variables.
 */
using System.Collections.Generic;

namespace CloudStairsEndPointCore.Domain.BusinessTasks.PersistenceModel.TaskParameters
{
    public class StepParametersTemplate
    {
        public StepParametersTemplate()
        {
            // Both lists start empty, so callers can add at once, though the public setters can
            // still replace them with null.
            InputVariables = new List<StepInputVariableTemplate>();
            InputInitVariables = new List<StepInputVariableTemplate>();
        }


        /// <summary>
        /// InputDocument is a public field, not a property like the other members.
        /// </summary>
        public string InputDocument;
        public string StepId { get; set; }
        public string StepName { get; set; }
        public string EnvironmentId { get; set; }
        public string EndPointId { get; set; } //Where to run. Null if none is selected.
        public List<StepInputVariableTemplate> InputVariables { get; set; }
        public List<StepInputVariableTemplate> InputInitVariables { get; set; }
    }
}
