/*
 * An entity holding a project's steps, set once at construction; one constructor also passes an
 * explicit id to Entity.
 */
using EvbeDor.Model.Designer.Steps;
using EvbeDor.Model.Designer.Types;

namespace EvbeDor.Model.Designer
{
    public class TaskProject : Entity
    {
        public TaskProject(TaskSteps steps, string id) : base(id)
        {
            Steps = steps;
        }

        public TaskProject(TaskSteps steps)
        {
            Steps = steps;
        }

        public TaskSteps Steps { get; private set; }
    }
}
