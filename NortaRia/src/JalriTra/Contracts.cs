using System.Collections.Generic;
using System.Text;

namespace JalriTra
{
    public interface IFileSystem
    {
        string ReadAllText(string path, Encoding encoding);
    }

    public interface IWebResourceClient
    {
        void SetBasicAuth(string user, string password);
        string DownloadString(string url, int timeout);
    }

    /// <summary>
    /// The master's side of the feed: which worker session keys are open.
    /// </summary>
    public interface IWcfWorkersFeed
    {
        bool OpenFeed(string key);
        bool CloseFeed(string key);
    }

    public interface IWcfWorkersFeedClientFactory
    {
        IWcfWorkersFeedClient New();
    }

    /// <summary>
    /// A worker's side of the feed.
    /// </summary>
    public interface IWcfWorkersFeedClient
    {
        void WriteRawOutput(string output);
        bool IsActive(string instanceKey);
    }

    public interface IRunningEnvironmentInfo
    {
        string ExecutableLocation { get; }
    }

    public interface IRunningWorkersRepository
    {
        IEnumerable<WorkerRuntimeInfoDto> All();
        void New(string key, WorkerConfigDto configDto);
    }

    /// <summary>
    /// Implemented by the app server: where the master feed listens.
    /// </summary>
    public interface IWcfAddresses
    {
        string MasterFeedUrl { get; }
    }

    /// <summary>
    /// Implemented by the app server: the worker program and how to start it.
    /// </summary>
    public interface IAppWorkerLauncherApplicationService
    {
        string WorkerExecutablePath { get; }
        string WorkerProcesName { get; }
        void Launch(string key, string appCode, string runtimeHash, string configHash, string version);
    }

    public class WorkerConfigDto
    {
        public WorkerConfigDto(string appCode, string runtimeHash, string configHash, string version)
        {
            AppCode = appCode;
            RuntimeHash = runtimeHash;
            ConfigHash = configHash;
            Version = version;
        }

        public string AppCode { get; }
        public string RuntimeHash { get; }
        public string ConfigHash { get; }
        public string Version { get; }
    }

    public class WorkerRuntimeInfoDto
    {
        public WorkerRuntimeInfoDto(WorkerConfigDto config)
        {
            Config = config;
        }

        public WorkerConfigDto Config { get; }
    }
}
