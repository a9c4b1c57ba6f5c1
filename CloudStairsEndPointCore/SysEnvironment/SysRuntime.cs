/*
 * Each Run makes a fresh temporary folder, writes the step's File items into it, starts the
 * command there with its standard streams redirected, and deletes the folder in a finally block,
 * even when the command fails. SetSettings reads only the runtime configuration.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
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
            // Gives each run its own folder, so concurrent runs do not share files.
            var workingFolder = Directory.CreateTempSubdirectory("sys-step-").FullName;
            var startInfo = new ProcessStartInfo(_config["Command"], _config["Arguments"] ?? "")
            {
                WorkingDirectory = workingFolder,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false
            };
            // The environment starts as a copy of the endpoint's own. Init variables are set
            // first, so an input variable with the same name overwrites the init value, and a null
            // value becomes "".
            foreach (var variable in RuntimeVariables.InitThenInput(inputInitVariables, inputVariables))
                startInfo.Environment[variable.Key] = Convert.ToString(variable.Value);
            try
            {
                IEnumerable<string> files = null;
                deploymentConfigs?.TryGetValue("File", out files);
                foreach (var fileXml in files ?? new string[0])
                {
                    var file = SysFactory.NewFileItemConfig();
                    file.FromXml(fileXml);
                    // Path.GetFileName keeps only the last segment, so "../data/in.csv" is written
                    // as in.csv inside the folder. Missing content writes an empty file.
                    File.WriteAllText(Path.Combine(workingFolder, Path.GetFileName(file["FileName"])), file["Content"] ?? "");
                }

                using (var process = Process.Start(startInfo))
                {
                    // Standard error is read line by line in the background, and a null Data only
                    // marks the end of the stream.
                    process.ErrorDataReceived += (s, e) =>
                    {
                        if (e.Data != null)
                            OnDebugOutputProduced?.Invoke(e.Data);
                    };
                    process.BeginErrorReadLine();
                    // Reading of standard output starts before the input is written, so a child
                    // that writes a lot while still reading does not fill its output pipe and
                    // block.
                    var output = process.StandardOutput.ReadToEndAsync();
                    process.StandardInput.Write(inputDocument ?? "");
                    // Closing standard input tells the command that the input has ended.
                    process.StandardInput.Close();
                    // The parameterless WaitForExit also waits for the redirected standard-error
                    // lines to be delivered.
                    process.WaitForExit();
                    // A nonzero exit code discards the output and throws.
                    if (process.ExitCode != 0)
                        throw new ApplicationException(_config["Command"] + " exited with code " + process.ExitCode);
                    return output.Result;
                }
            }
            finally
            {
                Directory.Delete(workingFolder, true);
            }
        }
    }
}
