/*
 * Groups the per-step parameter templates of a task with a primary endpoint identifier.
 */
using System.Collections.Generic;

namespace CloudStairsEndPointCore.Domain.BusinessTasks.PersistenceModel.TaskParameters
{
    public class StepsParametersTemplate
    {
        private List<StepParametersTemplate> _stepParameters = new List<StepParametersTemplate>();
        
        public StepsParametersTemplate()
        {
        }

        public List<StepParametersTemplate> StepParameters
        {
            get
            {
                return _stepParameters;
            }
            set
            {
                // Assigning null stores a fresh empty list, so StepParameters is never null when
                // read.
                _stepParameters = value ?? new List<StepParametersTemplate>();
            }
        }
        public string PrimaryEndPointId { get; set; }
    }
}
