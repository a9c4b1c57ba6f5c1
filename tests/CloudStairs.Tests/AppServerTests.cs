/*
 * Exercises the app-server infrastructure bindings against real pipes, processes, HTTP and files.
 * AppServerKernel builds a Ninject kernel from those bindings plus two test bindings: an address
 * set with a fresh master feed URL, and a launcher that starts shell processes. Each test builds
 * its own kernel and so serves its own feed pipe, which no other test shares. The tests cover feed
 * keys and output relay between the feed and its clients, launching and listing workers, the web
 * client's headers, credentials and timeout, and file reads.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using JalriTra;
using Ninject;
using NortaRia.Infrastructure;
using Xunit;

namespace CloudStairs.Tests
{
    public class AppServerTests
    {
        class Addresses : IWcfAddresses
        {
            /// <summary>
            /// The GUID gives every Addresses instance, and so every kernel, a different pipe.
            /// </summary>
            public string MasterFeedUrl { get; } = "net.pipe://localhost/tests-" + Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// Starts a copy of the shell named nortaria-wkr beside the entry assembly, with the
        /// config as its last four arguments.
        /// </summary>
        class ShellLauncher : IAppWorkerLauncherApplicationService
        {
            public readonly List<Process> Started = new List<Process>();
            public string WorkerProcesName => "nortaria-wkr";
            public string WorkerExecutablePath => Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), WorkerProcesName);

            public void Launch(string key, string appCode, string runtimeHash, string configHash, string version)
            {
                // Copying /bin/sh under the worker's name yields a real process with that name;
                // the copy is made once and reused by later launches.
                if (!File.Exists(WorkerExecutablePath))
                    File.Copy("/bin/sh", WorkerExecutablePath);
                // The values after the script are unused by it and only make the command line end
                // with app code, runtime hash, config hash and version; the key is not passed. The
                // trailing : keeps sleep from being the script's last command, so the shell itself
                // stays alive for about 30 seconds.
                Started.Add(Process.Start(WorkerExecutablePath, new[] { "-c", "sleep 30; :", appCode, runtimeHash, configHash, version }));
            }
        }

        static StandardKernel AppServerKernel(ShellLauncher launcher = null)
        {
            var kernel = new StandardKernel();
            kernel.Bind<IWcfAddresses>().ToConstant(new Addresses());
            kernel.Bind<IAppWorkerLauncherApplicationService>().ToConstant(launcher ?? new ShellLauncher());
            kernel.Load(new AppServerInfrastructureIoCBindings());
            return kernel;
        }

        [Fact]
        public void WorkersSeeOnlyOpenFeedKeysAndTheirOutputReachesTheSink()
        {
            using (var kernel = AppServerKernel())
            {
                var feed = kernel.Get<IWcfWorkersFeed>();
                var output = new List<string>();
                kernel.Get<NortaRia.IRawOutputSink>().OnOutput += output.Add;
                var client = kernel.Get<IWcfWorkersFeedClientFactory>().New();

                // OpenFeed answers true only for a key that is not already open, so the repeat
                // gives false.
                Assert.True(feed.OpenFeed("k1"));
                Assert.False(feed.OpenFeed("k1"));
                Assert.True(client.IsActive("k1"));
                Assert.False(client.IsActive("k2"));
                // The output is checked right after the call returns, so it must reach the sink
                // before the call completes.
                client.WriteRawOutput("hello master");
                Assert.Equal(new[] { "hello master" }, output);

                // CloseFeed mirrors OpenFeed: true for an open key, false once it is closed.
                Assert.True(feed.CloseFeed("k1"));
                Assert.False(feed.CloseFeed("k1"));
                Assert.False(client.IsActive("k1"));

                ((IDisposable)feed).Dispose();
                // A client made after the feed is disposed must report the key as inactive rather
                // than throw.
                Assert.False(kernel.Get<IWcfWorkersFeedClientFactory>().New().IsActive("k1"));
            }
        }

        [Fact]
        public void RunningWorkersAreLaunchedThroughTheCallerAndListedWithTheirConfig()
        {
            var launcher = new ShellLauncher();
            using (var kernel = AppServerKernel(launcher))
            {
                var workers = kernel.Get<IRunningWorkersRepository>();
                workers.New("k1", new WorkerConfigDto("app1", "rt1", "cfg1", "v1"));
                // Single checks that New launched exactly one process through the test launcher.
                var worker = launcher.Started.Single();
                try
                {
                    var listed = workers.All().Single(w => w.Config.AppCode == "app1");
                    Assert.Equal(new[] { "rt1", "cfg1" }, new[] { listed.Config.RuntimeHash, listed.Config.ConfigHash });
                }
                finally
                {
                    // Kill(true) ends the whole process tree, and WaitForExit makes sure the
                    // process is gone before the repository is asked again.
                    worker.Kill(true);
                    worker.WaitForExit();
                }
                Assert.DoesNotContain(workers.All(), w => w.Config.AppCode == "app1");
            }
        }

        [Fact]
        public void DownloadSendsXmlAcceptSignInAndIdentityHeadersAndTimesOut()
        {
            // Binding to port 0 lets the system pick a free port, which is then released for
            // HttpListener; another process could take it in between.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var url = "http://127.0.0.1:" + port + "/";
            var requests = new List<HttpListenerRequest>();
            var clientGaveUp = new ManualResetEventSlim();
            using (var listener = new HttpListener())
            using (var kernel = AppServerKernel())
            {
                listener.Prefixes.Add(url);
                listener.Start();
                var server = new Thread(() =>
                {
                    // The loop serves exactly three requests, one for each DownloadString call
                    // below.
                    for (int i = 0; i < 3; i++)
                    {
                        var context = listener.GetContext();
                        requests.Add(context.Request);
                        if (context.Request.Url.AbsolutePath == "/slow")
                            clientGaveUp.Wait(TimeSpan.FromSeconds(30));
                        var body = Encoding.UTF8.GetBytes("<ok/>");
                        try { context.Response.OutputStream.Write(body, 0, body.Length); context.Response.Close(); } catch (Exception) { }
                    }
                });
                server.Start();
                var client = kernel.Get<IWebResourceClient>();

                Assert.Equal("<ok/>", client.DownloadString(url, 5000));
                client.SetBasicAuth("user", "pass");
                Assert.Equal("<ok/>", client.DownloadString(url, 5000));
                Assert.Throws<WebException>(() => client.DownloadString(url + "slow", 300));
                clientGaveUp.Set();
                server.Join();

                Assert.Equal("application/xml", requests[0].Headers["Accept"]);
                // Only the second request, sent after SetBasicAuth, carries credentials, as Basic
                // with the base64 of user:pass.
                Assert.Null(requests[0].Headers["Authorization"]);
                Assert.Equal("Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("user:pass")), requests[1].Headers["Authorization"]);
                Assert.Equal(Environment.MachineName, requests[0].Headers["X-Ep-MachineName"]);
                Assert.All(new[] { "X-Ep-Version", "X-Ep-UserName", "X-Ep-OSVersion", "X-Ep-RuntimeVersion" }, h => Assert.False(string.IsNullOrEmpty(requests[0].Headers[h])));
            }
        }

        [Fact]
        public void FilesReadAsTextOrNullWhenMissingAndTheExecutableLocationIsTheEntryAssemblysFolder()
        {
            using (var kernel = AppServerKernel())
            {
                var fileSystem = kernel.Get<IFileSystem>();
                var path = Path.GetTempFileName();
                File.WriteAllText(path, "zażółć");
                // The non-ASCII text shows whether the given encoding is used when reading.
                Assert.Equal("zażółć", fileSystem.ReadAllText(path, Encoding.UTF8));
                File.Delete(path);
                // Once the file is deleted, ReadAllText gives null instead of throwing.
                Assert.Null(fileSystem.ReadAllText(path, Encoding.UTF8));

                Assert.Equal(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), kernel.Get<IRunningEnvironmentInfo>().ExecutableLocation);
            }
        }
    }
}
