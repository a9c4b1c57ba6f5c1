using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;

namespace CloudStairsEndPointTrustedStore.Repositories
{
    /// <summary>
    /// The CA certificates the messaging transport trusts: the files in the TrustedCertificates
    /// folder beside this assembly.
    /// </summary>
    public static class TrustedCertificates
    {
        public static X509Certificate2Collection Certificates
        {
            get
            {
                var certificates = new X509Certificate2Collection();
                var folder = Path.Combine(Path.GetDirectoryName(typeof(TrustedCertificates).Assembly.Location), "TrustedCertificates");
                if (Directory.Exists(folder))
                    foreach (var file in Directory.GetFiles(folder))
                        certificates.Add(X509CertificateLoader.LoadCertificateFromFile(file));
                return certificates;
            }
        }
    }
}
