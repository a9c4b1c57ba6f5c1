/*
 * Holds the ordered steps of a project. NewStep only builds a step of the given environment type
 * through the injected factory; the caller must pass it to Add for it to be enumerated.
 */
using System;
using System.Collections.Generic;
using CloudStairsUtilitiesCommon.Model;

namespace EvbeDor.Model.Designer.Steps
{
    public class TaskSteps : ConfigItems<TaskStep>
    {
        private List<TaskStep> _taskSteps = new List<TaskStep>();

        private Func<string, TaskStep> _taskStepFactory;
        
        internal TaskSteps(Func<string, TaskStep> taskStepFactory)
        {
            _taskStepFactory = taskStepFactory;
        }

        public override IEnumerator<TaskStep> GetEnumerator()
        {
            return _taskSteps.GetEnumerator();
        }

        public void Add(TaskStep taskStep)
        {
            _taskSteps.Add(taskStep);
        }

        public TaskStep NewStep(string environmentType)
        {
            return _taskStepFactory(environmentType);
        }
    }
}
