/*
 * Exposes XML conversion of step parameters by passing each call straight to the
 * TaskParametersConverter given to the internal constructor. It also offers a static hook that
 * adds component registrations to an Autofac ContainerBuilder.
 */
namespace AlveRo.ApplicationServices {
    using EvbeDor.Model.TaskParameters;
    using global::Autofac;


    using AlveRo.Infrastructure;

    public class ParametersEditor {
        private TaskParametersConverter _taskParametersConverter;

        internal ParametersEditor(TaskParametersConverter taskParametersConverter) {
            this._taskParametersConverter = taskParametersConverter;
        }

        /// <summary>
        /// Has to run before the builder's Build call, since Autofac takes no new registrations on
        /// a container that is already built.
        /// </summary>
        internal static void RegisterTypes(ContainerBuilder builder) {
            new TelviVio.Infrastructure.RuntimeCommonComponentsRegistrar(builder).RegisterInternalTypes();
        }

        public StepsParameters FromXml(string parametersXml) {
            return _taskParametersConverter.FromXml(parametersXml);
        }
        public string ToXml(StepsParameters parameters) {
            return _taskParametersConverter.ToXml(parameters);
        }

    }
}
