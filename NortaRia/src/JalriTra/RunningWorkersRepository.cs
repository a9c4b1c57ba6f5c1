/*
 * Lists the worker processes that are running from this program's own directory and rebuilds each
 * one's configuration from its command line; New starts a worker through the launcher service
 * instead. All is a lazy iterator. It looks up processes by the launcher's process name and skips
 * any that have exited, run from another directory, have no readable command line (read through
 * WMI), or throw while being inspected. It yields one DTO for each worker that remains.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace JalriTra
{
    public class RunningWorkersRepository : IRunningWorkersRepository
    {
        readonly IAppWorkerLauncherApplicationService _appWorkerLauncherApplicationService;
        /// <summary>
        /// Number of trailing command-line tokens kept. Tokens 0 to 2 of that tail are the app
        /// code, runtime hash and config hash, and the fourth is not read. For example, "w.exe A R
        /// C K" splits into five tokens, one is skipped, and the tail is [A, R, C, K].
        /// </summary>
        const int TAKE_LAST_ARGS_FROM_COMMANDLINE = 4;
        string _workersLocation = "";

        public RunningWorkersRepository(IAppWorkerLauncherApplicationService appWorkerLauncherApplicationService)
        {
            _appWorkerLauncherApplicationService = appWorkerLauncherApplicationService;
            // Directory of the entry assembly. A worker counts only if its main module lives in
            // this same directory.
            _workersLocation = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
        }

        /// <summary>
        /// Nothing runs until the result is enumerated, and each enumeration queries the processes
        /// again.
        /// </summary>
        public IEnumerable<WorkerRuntimeInfoDto> All()
        {
            var appWorkerExe = _appWorkerLauncherApplicationService.WorkerExecutablePath;
            var appWorkers = Process.GetProcessesByName(_appWorkerLauncherApplicationService.WorkerProcesName);
            Trace.TraceInformation($"All running workers searched by name: {_appWorkerLauncherApplicationService.WorkerProcesName}, found: {appWorkers?.Count()}");

            // Each Process is disposed when its iteration ends, including when a continue skips
            // it.
            foreach (var worker in appWorkers)
                using (worker)
                {
                    var commandLine = "";
                    try
                    {
                        Trace.TraceInformation($"PID:{worker.Id} SessionID:{worker.SessionId} Started:{GetStartTime(worker)} HasExited: {worker.HasExited}");
                        if (worker.HasExited)
                        {
                            Trace.TraceInformation("Worker exited");
                            continue;
                        }
                        var location = GetProcessLocation(worker);

                        // -- check if paths are equal
                        if (!ArePathsEqual(location, _workersLocation))
                        {
                            Trace.TraceInformation("Worker directory doesn't match: " + location + " " + _workersLocation);
                            continue;
                        }

                        // get command line, dispose
                        commandLine = GetCommandLine(worker);

                        if (string.IsNullOrEmpty(commandLine))
                        {
                            Trace.TraceInformation("No command line for worker: " + worker.Id);
                            continue;
                        }

                        Trace.WriteLine("commandLine:" + commandLine);
                    }
                    catch (Exception ex) when (ex is InvalidOperationException || ex is System.ComponentModel.Win32Exception)
                    {
                        // A worker that exits or cannot be accessed while being inspected can
                        // throw one of these two exception types; it is skipped so enumeration
                        // carries on.
                        Trace.WriteLine(ex.Message);
                        continue;
                    }

                    // -- build instance of worker
                    var args = GetAppWorkerCommandArguments(commandLine);
                    // Indices come from the last-four tail, so any extra tokens earlier in the
                    // command line, such as a path that contains spaces, do not shift them.
                    var appCode = args[0];
                    var runtimeHash = args[1];
                    var configHash = args[2];
                    // The version is always empty for workers discovered this way.
                    yield return new WorkerRuntimeInfoDto(new WorkerConfigDto(appCode, runtimeHash, configHash, /*version intentionally left empty*/""));
                }
        }


        string[] GetAppWorkerCommandArguments(string commandLine)
        {
            // Splits on single spaces. If there are fewer than four tokens, Skip gets a negative
            // count and keeps every token.
            var args = commandLine.Split(' ');
            return args.Skip(args.Length - TAKE_LAST_ARGS_FROM_COMMANDLINE).ToArray();
        }
        /// <summary>
        /// Returns DateTime.MinValue when the start time cannot be read, so the trace line in All
        /// still gets written.
        /// </summary>
        static DateTime GetStartTime(Process worker)
        {
            try
            {
                return worker.StartTime;
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.ToString());
            }
            return DateTime.MinValue;
        }

        public void New(string key, WorkerConfigDto configDto)
        {
            _appWorkerLauncherApplicationService.Launch(key, configDto.AppCode, configDto.RuntimeHash, configDto.ConfigHash, configDto.Version);
        }

        private static bool ArePathsEqual(string path1, string path2)
        {
            // The comparison ignores case after one trailing backslash is trimmed from each path,
            // so "C:\App\" matches "c:\app".
            if (string.Compare(RemoveTrailingSlash(path1), RemoveTrailingSlash(path2), /*IgnoreCase*/true) != 0)
                return false;
            return true;
        }
        private static string GetProcessLocation(Process process)
        {
            // Modules[0] is the process's main module, and its directory is used as the process
            // location.
            return System.IO.Path.GetDirectoryName(process.Modules[0].FileName);
        }
        private static string RemoveTrailingSlash(string path)
        {
            if (path.Last() == '\\')
                return path.Substring(0, path.Length - 1);
            return path;
        }

        private static string GetCommandLine(Process process)
        {
            // Queries WMI's Win32_Process by id. If the process is gone, the query returns no row,
            // SingleOrDefault gives null, and All treats that as having no command line.
            using (var searcher = new System.Management.ManagementObjectSearcher("SELECT CommandLine FROM Win32_Process WHERE ProcessId = " + process.Id))
            using (var objects = searcher.Get())
                return objects.Cast<System.Management.ManagementBaseObject>().SingleOrDefault()?["CommandLine"]?.ToString();
        }
    }
}
