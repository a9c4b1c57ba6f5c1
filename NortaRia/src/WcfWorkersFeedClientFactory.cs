/*
 * Creates worker-side clients of the master feed over named pipes. The constructor builds and
 * opens one channel factory, and each New call creates a fresh channel wrapped in a
 * WcfWorkersFeedClient, which the caller disposes.
 */
using JalriTra;
using System;
using System.Diagnostics;
using System.ServiceModel;

namespace NortaRia
{
    public class WcfWorkersFeedClientFactory : JalriTra.IWcfWorkersFeedClientFactory, IDisposable
    {
        readonly ChannelFactory<IMasterToWorkersServices> _channelFactory;
        public WcfWorkersFeedClientFactory(IWcfAddresses wcfAddresses)
        {
            // The path must match the relative endpoint name that WcfWorkersFeedHost registers
            // under the same base URL.
            var address = new EndpointAddress(wcfAddresses.MasterFeedUrl + "/masterToWorkersServices");
            // Five-second open, send and receive timeouts make calls to a missing or stalled
            // master fail quickly.
            var binding = new NetNamedPipeBinding
            { 
                ReceiveTimeout = TimeSpan.FromSeconds(5),
                SendTimeout = TimeSpan.FromSeconds(5),
                OpenTimeout = TimeSpan.FromSeconds(5)
            };
            _channelFactory = new ChannelFactory<IMasterToWorkersServices>(binding, address);
            _channelFactory.Open();
            Trace.TraceInformation($"Open master feed from worker: {address}");
        }
        public void Dispose() { (_channelFactory as IDisposable)?.Dispose(); }
        public JalriTra.IWcfWorkersFeedClient New()
        {
            return new WcfWorkersFeedClient(_channelFactory.CreateChannel());
        }
    }
}
