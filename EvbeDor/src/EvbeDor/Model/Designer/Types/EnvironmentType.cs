/*
 * Binds one environment type name to the step factory. Each NewStep call builds a new TaskStep of
 * that type without adding it to any TaskSteps collection.
 */
using System;
using EvbeDor.Model.Designer.Steps;

namespace EvbeDor.Model.Designer.Types
{
    public class EnvironmentType
    {
        private readonly string _type;

        private readonly Func<string, TaskStep> _taskStepFactory;

        internal EnvironmentType(Func<string, TaskStep> taskStepFactory, string type)
        {
            _type = type;
            _taskStepFactory = taskStepFactory;
        }

        public string Type
        {
            get
            {
                return _type;
            }
        }

        public TaskStep NewStep()
        {
            return _taskStepFactory(_type);
        }
    }
}
