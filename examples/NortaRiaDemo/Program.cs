using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using JalriTra;
using Ninject;
using IRawOutputSink = NortaRia.IRawOutputSink;
using NortaRia.Infrastructure;

// Does the app server's part: binds the feed address and a launcher, loads the module, opens a
// feed key, launches a worker (this program, in the worker role) that writes raw output while
// its key is active, lists the running workers, then closes the key.
var kernel = new StandardKernel();
kernel.Bind<IWcfAddresses>().To<DemoAddresses>();
kernel.Bind<IAppWorkerLauncherApplicationService>().To<DemoLauncher>();
kernel.Load(new AppServerInfrastructureIoCBindings());

if (args.Length > 0 && args[0] == "worker")
{
    // worker <key> <appCode> <runtimeHash> <configHash> <version>
    var client = kernel.Get<IWcfWorkersFeedClientFactory>().New();
    for (int i = 1; client.IsActive(args[1]); i++)
    {
        client.WriteRawOutput($"worker {Environment.ProcessId} of {args[2]}: line {i}");
        Thread.Sleep(300);
    }
    return;
}

var feed = kernel.Get<IWcfWorkersFeed>();
var linesSeen = new CountdownEvent(3);
kernel.Get<IRawOutputSink>().OnOutput += text =>
{
    Console.WriteLine("master got: " + text);
    if (!linesSeen.IsSet) linesSeen.Signal();
};
Console.WriteLine("open feed key-1: " + feed.OpenFeed("key-1"));

var workers = kernel.Get<IRunningWorkersRepository>();
workers.New("key-1", new WorkerConfigDto("demo-app", "runtime-1", "config-1", "1.0"));
linesSeen.Wait(TimeSpan.FromSeconds(30));
foreach (var worker in workers.All())
    Console.WriteLine($"running worker: app {worker.Config.AppCode}, runtime {worker.Config.RuntimeHash}, config {worker.Config.ConfigHash}, version {worker.Config.Version}");

Console.WriteLine("close feed key-1: " + feed.CloseFeed("key-1"));
DemoLauncher.Started?.WaitForExit(10000);
Console.WriteLine("worker exited: " + DemoLauncher.Started?.HasExited);
kernel.Dispose();

class DemoAddresses : IWcfAddresses
{
    public string MasterFeedUrl => "net.pipe://localhost/NortaRiaDemo";
}

class DemoLauncher : IAppWorkerLauncherApplicationService
{
    public static Process Started;
    public string WorkerExecutablePath => Path.Combine(AppContext.BaseDirectory, WorkerProcesName);
    public string WorkerProcesName => "NortaRiaWorker";

    public void Launch(string key, string appCode, string runtimeHash, string configHash, string version)
    {
        Started = Process.Start(WorkerExecutablePath, new[] { "worker", key, appCode, runtimeHash, configHash, version });
    }
}
