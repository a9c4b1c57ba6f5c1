/*
 * Reports the directory of the process's entry assembly, recomputed each time it is read.
 */
using JalriTra;

namespace NortaRia
{
    internal class RunningEnvironmentInfo : IRunningEnvironmentInfo
    {
        public string ExecutableLocation => System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
    }
}
