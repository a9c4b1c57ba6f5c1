using System;
using System.IO;
using System.Threading;
using Autofac;
using CloudStairsEndPointCore.Domain.Messeging.Abstract;
using CloudStairsMessaging.InfrastructureServices;
using TelviVio.InfrastructureServices;
using TelviVio.InfrastructureServices.MessageServices;

namespace CloudStairsEndPoint
{
    /// <summary>
    /// The endpoint: reads its settings file (the first argument, else endpoint.settings.xml beside
    /// the program), listens for run requests on its run-task topic and runs until stopped.
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            var settingsPath = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "endpoint.settings.xml");
            var settings = (EndPointRuntimeSettings)new XmlSerializerService().Deserialize(File.ReadAllText(settingsPath), typeof(EndPointRuntimeSettings));

            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            AppDomain.CurrentDomain.ProcessExit += (s, e) => stop.Set();

            using (Start(settings))
            {
                Console.WriteLine("Endpoint " + settings.EndPointId + " listening on " + settings.MessagingEndPointHost + ":" + settings.MessagingEndPointPort);
                stop.Wait();
            }
            return 0;
        }

        /// <summary>
        /// Builds the container and joins the message services: requests from the broker reach the
        /// task-run service, and what it produces goes back through the broker. Disposing stops it.
        /// </summary>
        internal static IContainer Start(EndPointRuntimeSettings settings)
        {
            var builder = new ContainerBuilder();
            new EndPointComponentsRegistrar(builder, settings).RegisterInternalTypes();
            var container = builder.Build();
            new MessageServicesHub(new IMessageService[]
            {
                container.Resolve<RemoteHubMessageService>(),
                container.Resolve<TaskRunMessageService>()
            });
            return container;
        }
    }
}
