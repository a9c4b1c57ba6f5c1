/*
 * Describes a task as an ordered list of step templates plus an identifier and description. The
 * Steps and Description setters turn null into an empty list or empty string, so readers never see
 * null there.
 */
using System.Collections.Generic;

namespace CloudStairsEndPointCore.Domain.BusinessTasks.PersistenceModel
{
    public class TaskTemplate
    {
        private string _description = string.Empty;
        private List<StepRuntimeTemplate> _steps = new List<StepRuntimeTemplate>();

        public TaskTemplate()
        {
        }

        public TaskTemplate(IEnumerable<StepRuntimeTemplate> steps)
        {
            // Copies the sequence into a new list, so later changes to the caller's collection do
            // not reach this template; a null argument throws from the List constructor.
            Steps = new List<StepRuntimeTemplate>(steps);
        }

        public string TaskTemplateId { get; set; }
        public List<StepRuntimeTemplate> Steps
        {
            get
            {
                return _steps;
            }
            set
            {
                _steps = value ?? new List<StepRuntimeTemplate>();
            }
        }
        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                _description = value ?? string.Empty;
            }
        }
    }
}
