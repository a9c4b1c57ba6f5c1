/*
 * Wraps one WCF channel to the master's feed service so a worker can send raw output and ask
 * whether its instance key is still open.
 */
using System;
using System.Diagnostics;
using System.ServiceModel;

namespace NortaRia
{
    public class WcfWorkersFeedClient : JalriTra.IWcfWorkersFeedClient, IDisposable
    {
        readonly IMasterToWorkersServices _wcfProxy;
        internal WcfWorkersFeedClient(IMasterToWorkersServices wcfProxy) { _wcfProxy = wcfProxy; }
        /// <summary>
        /// Close waits up to five seconds. If it throws, for example on a faulted channel, the
        /// error is traced and the channel is aborted so it is still torn down.
        /// </summary>
        public void Dispose()
        {
            try
            {
                (_wcfProxy as ICommunicationObject)?.Close(TimeSpan.FromSeconds(5));
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.ToString());
                (_wcfProxy as ICommunicationObject)?.Abort();
            }
        }
        /// <summary>
        /// Exceptions from this call reach the caller, unlike IsActive.
        /// </summary>
        public void WriteRawOutput(string output) => _wcfProxy.WriteRawOutput(output);
        /// <summary>
        /// Any failure, such as a timeout or an unreachable master, is reported as inactive.
        /// </summary>
        public bool IsActive(string instanceKey)
        {
            try
            {
                return _wcfProxy.IsActive(instanceKey);
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
