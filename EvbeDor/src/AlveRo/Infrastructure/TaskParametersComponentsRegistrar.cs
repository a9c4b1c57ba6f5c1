/*
 * Registers the step-parameter model types, their persistence templates and the converter with
 * Autofac, each resolvable by its own concrete type. Autofac supplies a Func<T> for any registered
 * T, so these registrations back the factory delegates that the model classes take in their
 * constructors.
 */
namespace AlveRo.Infrastructure {
    using GaltaNor.Infrastructure.Autofac;
    using EvbeDor.Model.TaskParameters;
    using CloudStairsEndPointCore.Domain.BusinessTasks.PersistenceModel.TaskParameters;
    using AlveRo.Model.TaskParameters;


    using global::Autofac;

    internal class TaskParametersComponentsRegistrar {
        protected readonly ContainerBuilder _containerBuilder;

        //
        //  Methods
        //

        public TaskParametersComponentsRegistrar(ContainerBuilder containerBuilder) {
            _containerBuilder = containerBuilder;
        }

        public virtual void RegisterInternalTypes() {

            // InputVariable, StepParameters and StepsParameters have only internal constructors,
            // which Autofac's default constructor selection, limited to public ones, would not
            // use.
            _containerBuilder.RegisterType<InputVariable>().FindInternalConstructors().AsSelf();
            _containerBuilder.RegisterType<StepParameters>().FindInternalConstructors().AsSelf();
            _containerBuilder.RegisterType<StepsParameters>().FindInternalConstructors().AsSelf();
            _containerBuilder.RegisterType<TaskParametersConverter>().FindInternalConstructors().AsSelf();

            _containerBuilder.RegisterType<StepsParametersTemplate>().FindInternalConstructors().AsSelf();
            _containerBuilder.RegisterType<StepParametersTemplate>().FindInternalConstructors().AsSelf();
            _containerBuilder.RegisterType<StepInputVariableTemplate>().FindInternalConstructors().AsSelf();
            
        }

    }
}
