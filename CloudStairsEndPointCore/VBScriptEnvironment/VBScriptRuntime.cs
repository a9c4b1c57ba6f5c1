/*
 * Runs one configured VBScript procedure per step: SetSettings loads the step's settings into a
 * config kept across calls, and each Run gives a fresh script engine the Script setting, then
 * calls Procedure with the step's variables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CloudStairsFramework.Domain.Configuration;
using CloudStairsFramework.Domain.Environments;
using MSScriptControl;
using VBScriptEnvironment.ComObjects;

namespace VBScriptEnvironment
{
    /// <summary>
    /// Adds the configured Script to a ScriptControl and runs the configured Procedure with the
    /// variables' values, init variables first, each wrapped in a ComStringWrapper.
    /// </summary>
    public class VBScriptRuntime : IEnvironmentRuntime
    {
        private readonly ConfigurationSettings _config = VBScriptFactory.NewRuntimeConfig();

        public void SetSettings(string templateSettings, string onPremisesSettings)
        {
            _config.FromXml(templateSettings);
        }

        public string Run(string inputDocument, IDictionary<string, IEnumerable<string>> deploymentConfigs = null, IDictionary<string, object> inputVariables = null, IDictionary<string, object> inputInitVariables = null)
        {
            // A new engine per call, because AddCode appends, so code from earlier runs never
            // piles up.
            var sc = new ScriptControl { Language = "vbscript", AllowUI = false };
            sc.AddCode(_config["Script"]);
            // Keys are dropped and only order counts: init {A=1} and input {B=x} give arguments
            // ("1", "x"), so the procedure must take exactly two parameters.
            object[] args = RuntimeVariables.InitThenInput(inputInitVariables, inputVariables)
                .Select(v => (object)new ComStringWrapper(Convert.ToString(v.Value)))
                .ToArray();
            // An Empty (null) result becomes "".
            return Convert.ToString(sc.Run(_config["Procedure"], ref args));
        }
    }
}
