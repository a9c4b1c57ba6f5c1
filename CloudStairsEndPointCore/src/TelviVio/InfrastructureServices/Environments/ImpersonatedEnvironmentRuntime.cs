/*
 * Decorates an environment runtime so that each Run executes inside an impersonation scope built
 * from ImpersonationData. Settings and event subscriptions pass through to the inner runtime.
 * Event add and remove are forwarded only when the inner runtime implements the matching producer
 * interface; otherwise subscribing has no effect.
 */
using System;
using CloudStairsFramework.Domain.Data;
using CloudStairsFramework.Domain.Environments;
using CloudStairsFramework.Domain.Runtime;
using TelviVio.Domain.Impersonation;

namespace TelviVio.InfrastructureServices.Environments
{
    class ImpersonatedEnvironmentRuntime : IEnvironmentRuntime, IDebugOutputProducer, IEventProducer
    {
        /// <summary>
        /// Creates instances from a given inner runtime and impersonation data. The container
        /// supplies the user factory parameter.
        /// </summary>
        public delegate ImpersonatedEnvironmentRuntime Factory(IEnvironmentRuntime underlyingRuntime, ImpersonationData impersonationData);

        private readonly IEnvironmentRuntime _underlyingRuntime;
        private readonly Func<IDisposable> _impersonate;

        public ImpersonatedEnvironmentRuntime(IEnvironmentRuntime underlyingRuntime, ImpersonationData impersonationData, Func<ImpersonableUser> impersonableUserFactory)
        {
            _underlyingRuntime = underlyingRuntime;
            // A new ImpersonableUser is requested on every Run, not once at construction, and
            // impersonation starts only when this delegate is invoked.
            _impersonate = () => impersonableUserFactory().Impersonate(impersonationData);

            // Handlers attach directly to the inner runtime's events; this wrapper never raises
            // them itself.
            var debugProducer = _underlyingRuntime as IDebugOutputProducer;
            if (debugProducer != null)
            {
                _addOnDebugOutputProduced = a => { debugProducer.OnDebugOutputProduced += a; };
                _removeOnDebugOutputProduced = a => { debugProducer.OnDebugOutputProduced -= a; };
            }

            var eventProducer = _underlyingRuntime as IEventProducer;
            if (eventProducer != null)
            {
                _addOnEventProduced = a => { eventProducer.OnEventProduced += a; };
                _removeOnEventProduced = a => { eventProducer.OnEventProduced -= a; };
            }

        }
        public string Run(string inputDocument, System.Collections.Generic.IDictionary<string, System.Collections.Generic.IEnumerable<string>> deploymentConfigs = null, System.Collections.Generic.IDictionary<string, object> inputVariables = null, System.Collections.Generic.IDictionary<string, object> inputInitVariables = null)
        {
            // The handle starts as null so that finally disposes only when impersonation actually
            // began. If starting impersonation throws, the error is traced and rethrown, and the
            // inner Run never executes.
            IDisposable impersonationHandle = null;
            try
            {
                try
                {
                    impersonationHandle = _impersonate();
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.TraceError(ex.ToString());
                    throw;
                }

                // The whole inner run happens under impersonation, which ends in finally whether
                // Run returns or throws.
                return _underlyingRuntime.Run(inputDocument, deploymentConfigs, inputVariables, inputInitVariables);
            }
            finally
            {
                if (impersonationHandle != null)
                    impersonationHandle.Dispose();
            }
        }

        public void SetSettings(string templateSettings, string onPremisesSettings)
        {
            _underlyingRuntime.SetSettings(templateSettings, onPremisesSettings);
        }

        /// <summary>
        /// Field initializers run before the constructor body, so these no-op defaults remain only
        /// when the inner runtime lacks the interface.
        /// </summary>
        private Action<Action<string>> _addOnDebugOutputProduced = _ => { };
        private Action<Action<string>> _removeOnDebugOutputProduced = _ => { };

        public event Action<string> OnDebugOutputProduced
        {
            add { _addOnDebugOutputProduced(value); }
            remove { _removeOnDebugOutputProduced(value); }
        }

        private Action<Action<BusinessEvent>> _addOnEventProduced = _ => { };
        private Action<Action<BusinessEvent>> _removeOnEventProduced = _ => { };
        public event Action<BusinessEvent> OnEventProduced
        {
            add { _addOnEventProduced(value); }
            remove { _removeOnEventProduced(value); }
        }
    }
}
