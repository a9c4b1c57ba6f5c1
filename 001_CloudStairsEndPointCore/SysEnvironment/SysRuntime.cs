using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using CloudStairsFramework.Domain.Configuration;
using CloudStairsFramework.Domain.Environments;
using CloudStairsFramework.Domain.Runtime;

namespace SysEnvironment
{
    /// <summary>
    /// Runs the operating-system command named by the runtime configuration (Command, Arguments).
    /// The input document goes to standard input and the variables to the environment; standard
    /// output is the result and each line of standard error is debug output.
    /// </summary>
    public class SysRuntime : IEnvironmentRuntime, IDebugOutputProducer
    {
        private readonly ConfigurationSettings _config = SysFactory.NewRuntimeConfig();

        public event Action<string> OnDebugOutputProduced;

        public void SetSettings(string templateSettings, string onPremisesSettings)
        {
            _config.FromXml(templateSettings);
        }

        public string Run(string inputDocument, IDictionary<string, IEnumerable<string>> deploymentConfigs = null, IDictionary<string, object> inputVariables = null, IDictionary<string, object> inputInitVariables = null)
        {
            var startInfo = new ProcessStartInfo(_config["Command"], _config["Arguments"] ?? "")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false
            };
            foreach (var variable in (inputInitVariables ?? new Dictionary<string, object>()).Concat(inputVariables ?? new Dictionary<string, object>()))
                startInfo.Environment[variable.Key] = Convert.ToString(variable.Value);

            using (var process = Process.Start(startInfo))
            {
                process.ErrorDataReceived += (s, e) =>
                {
                    if (e.Data != null)
                        OnDebugOutputProduced?.Invoke(e.Data);
                };
                process.BeginErrorReadLine();
                var output = process.StandardOutput.ReadToEndAsync();
                process.StandardInput.Write(inputDocument ?? "");
                process.StandardInput.Close();
                process.WaitForExit();
                if (process.ExitCode != 0)
                    throw new ApplicationException(_config["Command"] + " exited with code " + process.ExitCode);
                return output.Result;
            }
        }
    }
}
