using System.Security.Cryptography.X509Certificates;

namespace CloudStairsMessaging.InfrastructureServices.Messaging
{
    /// <summary>
    /// Where and how to connect to the messaging broker: TLS, the broker's certificate checked
    /// against the trusted certificates, user and password.
    /// </summary>
    public class MessagingConnectionInfo
    {
        public MessagingConnectionInfo(string host, int port, string clientId, string user, string password, X509Certificate2Collection trustedCertificates, bool cleanSession, X509Certificate2 clientCertificate)
        {
            Host = host;
            Port = port;
            ClientId = clientId;
            User = user;
            Password = password;
            TrustedCertificates = trustedCertificates;
            CleanSession = cleanSession;
            ClientCertificate = clientCertificate;
        }

        public string Host { get; }
        public int Port { get; }
        public string ClientId { get; }
        public string User { get; }
        public string Password { get; }
        public X509Certificate2Collection TrustedCertificates { get; }
        public bool CleanSession { get; }
        /// <summary>
        /// Offered to the broker when set.
        /// </summary>
        public X509Certificate2 ClientCertificate { get; }
    }
}
