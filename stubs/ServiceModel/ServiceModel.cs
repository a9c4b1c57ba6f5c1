// Stand-in for WCF's System.ServiceModel named pipes, which .NET does not have: only the members
// that the master feed's host and its workers' clients call. A ServiceHost serves its singleton
// on a local pipe named from the endpoint address; a ChannelFactory's channel sends each call
// (operation name and JSON arguments) over that pipe and returns the answer.
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace System.ServiceModel
{
    public enum InstanceContextMode { PerSession, PerCall, Single }

    public enum CommunicationState { Created, Opening, Opened, Closing, Closed, Faulted }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceBehaviorAttribute : Attribute
    {
        public InstanceContextMode InstanceContextMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Interface)]
    public sealed class ServiceContractAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class OperationContractAttribute : Attribute { }

    public class CommunicationException : Exception
    {
        public CommunicationException(string message, Exception innerException = null) : base(message, innerException) { }
    }

    public interface ICommunicationObject
    {
        CommunicationState State { get; }
        void Close(TimeSpan timeout);
        void Abort();
    }

    public class NetNamedPipeBinding
    {
        public TimeSpan ReceiveTimeout { get; set; } = TimeSpan.FromMinutes(10);
        public TimeSpan SendTimeout { get; set; } = TimeSpan.FromMinutes(1);
        public TimeSpan OpenTimeout { get; set; } = TimeSpan.FromMinutes(1);
    }

    public class EndpointAddress
    {
        public EndpointAddress(string uri) { Uri = new Uri(uri); }
        public Uri Uri { get; }

        /// <summary>
        /// The local pipe that serves this address.
        /// </summary>
        internal string PipeName =>
            "wcf_" + Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(Uri.AbsoluteUri.TrimEnd('/').ToLowerInvariant()))).Substring(0, 24);
    }

    public class ServiceEndpoint
    {
        internal ServiceEndpoint(Type contract, Uri listenUri) { Contract = contract; ListenUri = listenUri; }
        public Type Contract { get; }
        public Uri ListenUri { get; }
    }

    public class ServiceDescription
    {
        public List<ServiceEndpoint> Endpoints { get; } = new List<ServiceEndpoint>();
    }

    public class ServiceHost : ICommunicationObject
    {
        private readonly object _singleton;
        private readonly Uri _baseAddress;
        private readonly CancellationTokenSource _stop = new CancellationTokenSource();
        private readonly List<Task> _listeners = new List<Task>();

        /// <summary>
        /// Unlike WCF, which refuses a singleton instance unless the service's ServiceBehavior sets
        /// InstanceContextMode.Single, this stub accepts any object and never reads the attribute.
        /// </summary>
        public ServiceHost(object singletonInstance, params Uri[] baseAddresses)
        {
            _singleton = singletonInstance;
            _baseAddress = baseAddresses.First();
        }

        public ServiceDescription Description { get; } = new ServiceDescription();
        public CommunicationState State { get; private set; }

        /// <summary>
        /// The binding argument is ignored here, while WCF applies it to the endpoint.
        /// </summary>
        public void AddServiceEndpoint(Type implementedContract, NetNamedPipeBinding binding, string address)
        {
            Description.Endpoints.Add(new ServiceEndpoint(implementedContract, new Uri(_baseAddress.AbsoluteUri.TrimEnd('/') + "/" + address)));
        }

        public void Open()
        {
            foreach (var endpoint in Description.Endpoints)
            {
                var pipeName = new EndpointAddress(endpoint.ListenUri.AbsoluteUri).PipeName;
                var first = NewPipe(pipeName);
                _listeners.Add(Task.Run(() => Listen(pipeName, first, endpoint.Contract)));
            }
            State = CommunicationState.Opened;
        }

        private static NamedPipeServerStream NewPipe(string pipeName) =>
            new NamedPipeServerStream(pipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);

        private async Task Listen(string pipeName, NamedPipeServerStream pipe, Type contract)
        {
            while (!_stop.IsCancellationRequested)
            {
                try
                {
                    await pipe.WaitForConnectionAsync(_stop.Token);
                }
                catch (OperationCanceledException)
                {
                    pipe.Dispose();
                    return;
                }
                var connected = pipe;
                _ = Task.Run(() => Serve(connected, contract));
                pipe = NewPipe(pipeName);
            }
            pipe.Dispose();
        }

        private void Serve(NamedPipeServerStream pipe, Type contract)
        {
            using (pipe)
            using (var reader = new BinaryReader(pipe, Encoding.UTF8, true))
            using (var writer = new BinaryWriter(pipe, Encoding.UTF8, true))
            {
                try
                {
                    var method = contract.GetMethod(reader.ReadString());
                    var parameters = method.GetParameters();
                    var arguments = parameters.Select(p => JsonSerializer.Deserialize(reader.ReadString(), p.ParameterType)).ToArray();
                    var result = method.Invoke(_singleton, arguments);
                    writer.Write(true);
                    writer.Write(JsonSerializer.Serialize(result, method.ReturnType == typeof(void) ? typeof(object) : method.ReturnType));
                }
                catch (Exception ex)
                {
                    writer.Write(false);
                    // In this stub the service's exception message reaches the caller, whereas WCF
                    // by default sends clients a generic fault unless exception details are
                    // included.
                    writer.Write((ex is TargetInvocationException ? ex.InnerException : ex).Message);
                }
            }
        }

        public void Close(TimeSpan timeout)
        {
            State = CommunicationState.Closing;
            _stop.Cancel();
            // If WaitAll runs out of time, this stub ignores it, whereas WCF's Close throws a
            // TimeoutException once the timeout passes.
            Task.WaitAll(_listeners.ToArray(), timeout);
            State = CommunicationState.Closed;
        }

        public void Abort()
        {
            _stop.Cancel();
            State = CommunicationState.Closed;
        }
    }

    public class ChannelFactory<TChannel> : ICommunicationObject, IDisposable
    {
        private readonly NetNamedPipeBinding _binding;
        private readonly EndpointAddress _address;

        public ChannelFactory(NetNamedPipeBinding binding, EndpointAddress address)
        {
            _binding = binding;
            _address = address;
        }

        public CommunicationState State { get; private set; }

        public void Open() { State = CommunicationState.Opened; }

        public TChannel CreateChannel()
        {
            // WCF's CreateChannel opens a factory that is still in the Created state, while this
            // stub throws instead.
            if (State != CommunicationState.Opened)
                throw new InvalidOperationException("The channel factory is not open");
            var channel = DispatchProxy.Create<TChannel, PipeChannel>();
            ((PipeChannel)(object)channel).Connect(_binding, _address);
            return channel;
        }

        public void Close(TimeSpan timeout) { State = CommunicationState.Closed; }
        public void Abort() { State = CommunicationState.Closed; }
        public void Dispose() { State = CommunicationState.Closed; }
    }

    /// <summary>
    /// A channel: each call of the contract goes to the service over its own pipe connection.
    /// </summary>
    public class PipeChannel : DispatchProxy, ICommunicationObject
    {
        private NetNamedPipeBinding _binding;
        private EndpointAddress _address;

        internal void Connect(NetNamedPipeBinding binding, EndpointAddress address)
        {
            _binding = binding;
            _address = address;
            State = CommunicationState.Opened;
        }

        public CommunicationState State { get; private set; }
        public void Close(TimeSpan timeout) { State = CommunicationState.Closed; }
        public void Abort() { State = CommunicationState.Closed; }

        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            if (State != CommunicationState.Opened)
                throw new CommunicationException("The channel is closed");
            try
            {
                using (var pipe = new NamedPipeClientStream(".", _address.PipeName, PipeDirection.InOut))
                {
                    pipe.Connect((int)_binding.OpenTimeout.TotalMilliseconds);
                    using (var writer = new BinaryWriter(pipe, Encoding.UTF8, true))
                    using (var reader = new BinaryReader(pipe, Encoding.UTF8, true))
                    {
                        writer.Write(targetMethod.Name);
                        var parameters = targetMethod.GetParameters();
                        for (int i = 0; i < parameters.Length; i++)
                            writer.Write(JsonSerializer.Serialize(args[i], parameters[i].ParameterType));
                        writer.Flush();
                        var answerTask = Task.Run(() => (ok: reader.ReadBoolean(), text: reader.ReadString()));
                        // The wait for an answer is bounded by ReceiveTimeout here, while WCF
                        // bounds a client call by the binding's SendTimeout.
                        if (!answerTask.Wait(_binding.ReceiveTimeout))
                            throw new TimeoutException("No answer from " + _address.Uri);
                        var answer = answerTask.Result;
                        if (!answer.ok)
                            throw new CommunicationException(answer.text);
                        return targetMethod.ReturnType == typeof(void) ? null : JsonSerializer.Deserialize(answer.text, targetMethod.ReturnType);
                    }
                }
            }
            catch (Exception ex) when (!(ex is CommunicationException))
            {
                State = CommunicationState.Faulted;
                throw new CommunicationException("Call to " + _address.Uri + " failed", ex);
            }
        }
    }
}
