/*
 * MQTT transport built on MQTTnet. The constructor installs one receive handler that routes each
 * incoming message by exact topic to the callback registered through ListenOnMessages, sets up TLS
 * that checks the broker certificate against the caller's CA set, and connects. Subscribing,
 * publishing and disconnecting all block on the asynchronous client calls. The delegate type lets
 * a transport be created from connection info alone.
 */
using System;
using System.Buffers;
using System.Collections.Concurrent;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CloudStairsEndPointCore.Infrastructure;
using CloudStairsMessaging.InfrastructureServices.Messaging;
using MQTTnet;
using MQTTnet.Protocol;

namespace CloudStairsMessaging.InfrastructureServices.MessagingTransportService
{
    public delegate MessagingTransportService MessagingTransportServiceSimpleFactory(MessagingConnectionInfo connectionInfo);

    /// <summary>
    /// MQTT transport: an address is a topic. Connects when constructed; disposing disconnects.
    /// </summary>
    public class MessagingTransportService : ITransportService
    {
        private readonly IMqttClient _client;
        /// <summary>
        /// Concurrent because the receive handler reads it on the client's threads while
        /// ListenOnMessages writes to it.
        /// </summary>
        private readonly ConcurrentDictionary<string, Action<string>> _listeners = new ConcurrentDictionary<string, Action<string>>();

        public MessagingTransportService(MessagingConnectionInfo connectionInfo)
        {
            _client = new MqttClientFactory().CreateMqttClient();
            // Installed before connecting, so messages delivered right after the connection are
            // not lost. Lookup is by exact topic: a wildcard subscription such as "jobs/#"
            // receives messages under concrete topics like "jobs/1", which find no callback.
            // Payloads are decoded as UTF-8.
            _client.ApplicationMessageReceivedAsync += e =>
            {
                if (_listeners.TryGetValue(e.ApplicationMessage.Topic, out var onMessage))
                    onMessage(Encoding.UTF8.GetString(e.ApplicationMessage.Payload.ToArray()));
                return Task.CompletedTask;
            };
            var options = new MqttClientOptionsBuilder()
                .WithTcpServer(connectionInfo.Host, connectionInfo.Port)
                .WithClientId(connectionInfo.ClientId)
                .WithCredentials(connectionInfo.User, connectionInfo.Password)
                .WithCleanSession(connectionInfo.CleanSession)
                .WithTlsOptions(tls =>
                {
                    tls.UseTls()
                       .WithTargetHost(connectionInfo.Host)
                       .WithCertificateValidationHandler(e => IsTrusted(e.Certificate, e.SslPolicyErrors, connectionInfo.TrustedCertificates));
                    if (connectionInfo.ClientCertificate != null)
                        tls.WithClientCertificates(new[] { connectionInfo.ClientCertificate });
                })
                .Build();
            // Blocks until connected, and a failed connection throws out of the constructor.
            _client.ConnectAsync(options, CancellationToken.None).GetAwaiter().GetResult();
        }

        /// <summary>
        /// The broker's certificate must match the host and chain to one of the trusted
        /// certificates.
        /// </summary>
        private static bool IsTrusted(X509Certificate certificate, SslPolicyErrors errors, X509Certificate2Collection trustedCertificates)
        {
            // Rejects a missing certificate, a host-name mismatch or an empty trust set. Other
            // policy errors, such as an unknown root, are settled by the chain built below.
            if (certificate == null || (errors & SslPolicyErrors.RemoteCertificateNameMismatch) != 0 || trustedCertificates == null || trustedCertificates.Count == 0)
                return false;
            using (var chain = new X509Chain())
            {
                // Only the given certificates count as roots, and revocation is not checked.
                chain.ChainPolicy.TrustMode = X509ChainTrustMode.CustomRootTrust;
                chain.ChainPolicy.CustomTrustStore.AddRange(trustedCertificates);
                chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                return chain.Build(new X509Certificate2(certificate));
            }
        }

        public void ListenOnMessages(string address, Action<string> onMessage, TimeSpan timeout)
        {
            // Registered before subscribing, so a message arriving as the subscription completes
            // still finds its callback. A second call for the same address replaces the callback.
            _listeners[address] = onMessage;
            // The timeout cancels only the subscribe call. For example, TimeSpan.FromSeconds(10)
            // gives up after ten seconds.
            using (var cancellation = new CancellationTokenSource(timeout))
            {
                var subscribe = new MqttClientSubscribeOptionsBuilder()
                    .WithTopicFilter(address, MqttQualityOfServiceLevel.AtLeastOnce)
                    .Build();
                _client.SubscribeAsync(subscribe, cancellation.Token).GetAwaiter().GetResult();
            }
        }

        public void SendMessage(string to, string xml)
        {
            // QoS AtLeastOnce means the broker may deliver the same message more than once.
            var message = new MqttApplicationMessageBuilder()
                .WithTopic(to)
                .WithPayload(xml)
                .WithQualityOfServiceLevel(MqttQualityOfServiceLevel.AtLeastOnce)
                .Build();
            _client.PublishAsync(message, CancellationToken.None).GetAwaiter().GetResult();
        }

        public void Dispose()
        {
            // Disconnects only while connected, then always disposes the client.
            if (_client.IsConnected)
                _client.DisconnectAsync(new MqttClientDisconnectOptionsBuilder().Build(), CancellationToken.None).GetAwaiter().GetResult();
            _client.Dispose();
        }
    }
}
