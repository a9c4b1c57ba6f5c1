/*
 * Loads the step's assemblies into the endpoint process and calls one method by reflection,
 * filling each parameter by its exact type. SetSettings reads only the runtime configuration and
 * ignores the on-premises settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CloudStairsFramework.Domain.Configuration;
using CloudStairsFramework.Domain.Environments;
using CloudStairsFramework.Domain.Runtime;

namespace NetAssemblyEnvironment
{
    /// <summary>
    /// Calls the public static method named by the runtime configuration (TypeName, MethodName)
    /// from the step's Base64 assemblies, handed in under deploymentConfigs["EnvironmentAssemblies"].
    /// Parameters are given by type: string gets the input document, IDictionary&lt;string, object&gt;
    /// the variables, Action&lt;string&gt; writes debug output and Action&lt;BusinessEvent&gt; raises an
    /// event. The return value is the result.
    /// </summary>
    public class NetAssemblyRuntime : IEnvironmentRuntime, IDebugOutputProducer, IEventProducer
    {
        /// <summary>
        /// The deploymentConfigs key where Run looks for the Base64 assemblies.
        /// </summary>
        public const string EnvironmentAssembliesKey = "EnvironmentAssemblies";

        private readonly ConfigurationSettings _config = NetAssemblyFactory.NewRuntimeConfig();

        public event Action<string> OnDebugOutputProduced;
        public event Action<BusinessEvent> OnEventProduced;

        public void SetSettings(string templateSettings, string onPremisesSettings)
        {
            _config.FromXml(templateSettings);
        }

        public string Run(string inputDocument, IDictionary<string, IEnumerable<string>> deploymentConfigs = null, IDictionary<string, object> inputVariables = null, IDictionary<string, object> inputInitVariables = null)
        {
            IEnumerable<string> assemblies = null;
            // A null dictionary or a missing key leaves assemblies null, which counts as none and
            // ends in TypeLoadException.
            deploymentConfigs?.TryGetValue(EnvironmentAssembliesKey, out assemblies);
            // Select is lazy, so assemblies are loaded in order only until one contains the type.
            // Assembly.GetType needs the full name, such as Steps.Sorter.
            var type = (assemblies ?? new string[0])
                .Select(a => Assembly.Load(Convert.FromBase64String(a)).GetType(_config["TypeName"]))
                .FirstOrDefault(t => t != null)
                ?? throw new TypeLoadException("Type not found in the step's assemblies: " + _config["TypeName"]);
            // Type.GetMethod with a name throws AmbiguousMatchException when the public static
            // method is overloaded.
            var method = type.GetMethod(_config["MethodName"], BindingFlags.Public | BindingFlags.Static)
                ?? throw new MissingMethodException(_config["TypeName"], _config["MethodName"]);

            // ToDictionary throws ArgumentException when a name appears in both the init and the
            // input variables.
            var variables = RuntimeVariables.InitThenInput(inputInitVariables, inputVariables)
                .ToDictionary(v => v.Key, v => v.Value);
            // Each wrapper reads the event at call time, so it reaches the subscribers present
            // when the method writes output.
            Action<string> debugOutput = text => OnDebugOutputProduced?.Invoke(text);
            Action<BusinessEvent> raiseEvent = e => OnEventProduced?.Invoke(e);
            // Matching is by exact type, so object or IEnumerable parameters are rejected. For
            // Sort(string doc, Action<string> log), the call gets the input document and the debug
            // wrapper, and two string parameters would both get the document.
            var arguments = method.GetParameters().Select(p =>
                p.ParameterType == typeof(string) ? inputDocument :
                p.ParameterType == typeof(IDictionary<string, object>) ? variables :
                p.ParameterType == typeof(Action<string>) ? debugOutput :
                p.ParameterType == typeof(Action<BusinessEvent>) ? (object)raiseEvent :
                throw new NotSupportedException("Parameter type not supported: " + p.ParameterType)).ToArray();
            try
            {
                // A void method or a null return gives an empty string, because Convert.ToString
                // of null object is "".
                return Convert.ToString(method.Invoke(null, arguments));
            }
            catch (TargetInvocationException ex)
            {
                // Rethrows the method's own exception instead of the reflection wrapper.
                throw ex.InnerException;
            }
        }
    }
}
