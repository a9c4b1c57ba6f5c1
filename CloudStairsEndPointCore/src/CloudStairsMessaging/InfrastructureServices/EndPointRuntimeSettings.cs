using System.Collections.Generic;
using TelviVio.Domain;

namespace CloudStairsMessaging.InfrastructureServices
{
    /// <summary>
    /// The endpoint's settings file: its id, the broker and its user, the endpoint's signing
    /// certificate (Base64 PFX with its private key), the authors it trusts (Base64 certificates)
    /// and the on-premises settings of its local environments.
    /// </summary>
    public class EndPointRuntimeSettings
    {
        public string EndPointId { get; set; }
        public string MessagingEndPointHost { get; set; }
        public int MessagingEndPointPort { get; set; }
        public string MessagingEndPointUserName { get; set; }
        public string MessagingEndPointUserPassword { get; set; }
        public string SigningCertificate { get; set; }
        public List<string> TrustedAuthors { get; set; } = new List<string>();
        public LocalEnvironments LocalEnvironments { get; set; } = new LocalEnvironments();
    }
}
