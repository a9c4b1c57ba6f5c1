using JalriTra;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.ServiceModel;

namespace NortaRia
{
    /// <summary>
    /// Single instance mode is required for ServiceHost to accept an already built service object,
    /// so this one object handles every call, possibly on several threads at once.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    internal class MasterToWorkersServices : IMasterToWorkersServices
    {
        readonly Func<string, bool> _isActiveThreadSafe;
        readonly Action<string> _writeOutput;
        public MasterToWorkersServices(Func<string, bool> isActiveThreadSafe, Action<string> writeOutput)
        {
            _isActiveThreadSafe = isActiveThreadSafe;
            _writeOutput = writeOutput;
        }
        public bool IsActive(string key) => _isActiveThreadSafe.Invoke(key);
        public void WriteRawOutput(string text) => _writeOutput.Invoke(text);
    }

    /// <summary>
    /// Contract shared by the host and by the worker-side channel factory.
    /// </summary>
    [ServiceContract]
    internal interface IMasterToWorkersServices
    {
        [OperationContract]
        bool IsActive(string key);

        [OperationContract]
        void WriteRawOutput(string text);
    }

    public class WcfWorkersFeedHost : JalriTra.IWcfWorkersFeed, IDisposable
    {
        readonly ServiceHost _serviceHost;
        /// <summary>
        /// Only key presence matters, and the stored value is never read. The concurrent dictionary
        /// lets WCF threads check keys while OpenFeed and CloseFeed change them.
        /// </summary>
        readonly ConcurrentDictionary<string, bool> _activeKeys = new ConcurrentDictionary<string, bool>();
        public WcfWorkersFeedHost(IWcfAddresses wcfAddresses, IRawOutputSink rawOutputSink)
        {
            // The lambdas read _activeKeys at call time, so keys opened or closed later are seen
            // by workers immediately. Worker output goes straight to the sink's NotifyOutput.
            _serviceHost = new ServiceHost(
                new MasterToWorkersServices(isActiveThreadSafe: k => _activeKeys.ContainsKey(k), writeOutput: rawOutputSink.NotifyOutput),
                baseAddresses: new[] { new Uri(wcfAddresses.MasterFeedUrl) });
            // This relative address resolves under MasterFeedUrl to the same address that
            // WcfWorkersFeedClientFactory connects to.
            _serviceHost.AddServiceEndpoint(typeof(IMasterToWorkersServices),new NetNamedPipeBinding(), "masterToWorkersServices");
            _serviceHost.Open();
            foreach (var endpoint in _serviceHost.Description.Endpoints)
                Trace.WriteLine("Open master feed: " + endpoint.ListenUri.AbsoluteUri);

            // test the client
            {
                var address = new EndpointAddress(wcfAddresses.MasterFeedUrl + "/masterToWorkersServices");
                var binding = new NetNamedPipeBinding
                {
                    ReceiveTimeout = TimeSpan.FromSeconds(5),
                    SendTimeout = TimeSpan.FromSeconds(5),
                    OpenTimeout = TimeSpan.FromSeconds(5)
                };
                using (var channelFactory = new ChannelFactory<IMasterToWorkersServices>(binding, address))
                {
                    channelFactory.Open();
                    var proxy = channelFactory.CreateChannel();
                    // Probe call through a real client with five-second timeouts. If the endpoint
                    // does not answer, the exception leaves the constructor and the host is never
                    // handed out.
                    proxy.IsActive("abc");
                }
            }
        }
        public bool CloseFeed(string key)
        {
            // Returns false when the key was not open.
            return _activeKeys.TryRemove(key, out _);
        }

        /// <summary>
        /// Returns false if the key is already open.
        /// </summary>
        public bool OpenFeed(string key)
        {
            return _activeKeys.TryAdd(key, true);
        }

        public void Dispose()
        {
            // Closing a faulted host throws, so a faulted host is aborted; otherwise it closes
            // gracefully, waiting up to ten seconds.
            if (_serviceHost.State == CommunicationState.Faulted)
                _serviceHost.Abort();
            else
                _serviceHost.Close(TimeSpan.FromSeconds(10));
        }
    }
}
