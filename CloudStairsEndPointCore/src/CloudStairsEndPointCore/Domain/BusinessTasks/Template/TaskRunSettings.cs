/*
 * Run-time choices for a task: the host each step maps to, string parameter values and an input
 * document string. Both mapping setters replace null with a new empty collection, so readers never
 * see null there.
 */
using CloudStairsEndPointCore.Domain.BusinessTasks.Template.Mapping;
using CloudStairsEndPointCore.Domain.DataMapping;

namespace CloudStairsEndPointCore.Domain.BusinessTasks.Template
{
    public class TaskRunSettings
    {
        private StepMappings _runEnvironments = new StepMappings();
        private Mappings _runParameters = new Mappings();

        public StepMappings StepToLocalEnvironmentMappings
        {
            get {
                return _runEnvironments;
            }
            set
            {
                _runEnvironments = value ?? new StepMappings();
            }
        } 
        public Mappings RunParameterValues
        {
            get
            {
                return _runParameters;
            }
            set
            {
                _runParameters = value ?? new Mappings();
            }
        }
        /// <summary>
        /// InputDocument has no null guard and may be null.
        /// </summary>
        public string InputDocument { get; set; }
    }
}
