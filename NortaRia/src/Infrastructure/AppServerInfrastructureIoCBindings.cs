/*
 * Registers the infrastructure implementations with Ninject, each in singleton scope so every
 * consumer shares one instance. This matters for the feed host: it keeps the set of open keys and
 * opens its named-pipe service in its constructor, so a single object must serve all callers.
 */
using Ninject.Modules;
using JalriTra;
using NortaRia;

namespace NortaRia.Infrastructure
{
    public class AppServerInfrastructureIoCBindings : NinjectModule
    {
        public override void Load()
        {
            Bind<IWebResourceClient>().To<WebResourceClient>().InSingletonScope();
            Bind<IWcfWorkersFeed>().To<WcfWorkersFeedHost>().InSingletonScope();
            Bind<IRunningEnvironmentInfo>().To<RunningEnvironmentInfo>().InSingletonScope();
            Bind<IRunningWorkersRepository>().To<RunningWorkersRepository>().InSingletonScope();
            Bind<IWcfWorkersFeedClientFactory>().To<WcfWorkersFeedClientFactory>().InSingletonScope();
            Bind<IFileSystem>().To<FileSystem>().InSingletonScope();
            Bind<IRawOutputSink>().To<RawOutputSink>().InSingletonScope();
        }
    }
}
