/*
 * Supplies the default author certificate from a string that is read through a delegate on every
 * request. Short strings are looked up as thumbprints in a current-user certificate store, and
 * long ones are decoded as Base64 certificate data. The certificate is returned only if it carries
 * a private key.
 */
namespace EvbeDor.Model.Security {
    using System.Security.Cryptography.X509Certificates;

    using System;


    using TelviVio.Repositories;

    public class CertStoreDefaultAuthorRepository : IDefaultAuthorRepository {
        /// <summary>
        /// Name of the current-user store searched by thumbprint; "My" is the personal certificate
        /// store.
        /// </summary>
        public string Store { get; set; } = "My";
        public CertStoreDefaultAuthorRepository(Func<string> certificateOrThumbprint) {
            CertificateOrThumbprint = certificateOrThumbprint;
        }
        public Func<string> CertificateOrThumbprint { get; private set; }
        #region IDefaultAuthorRepository

        public X509Certificate2 GetDefaultAuthor() {
            X509Certificate2 certificate = null;
            string certificateOrThumbprint = this.CertificateOrThumbprint.Invoke();
            // Length is the only test: under 200 characters counts as a thumbprint (a SHA-1
            // thumbprint is 40 hex characters), and 200 or more counts as Base64 data.
            if (certificateOrThumbprint.Length < 200) {
                certificate = LoadCertificateByThumbprint(certificateOrThumbprint);
            }
            else {
                certificate = LoadCertificateFromString(certificateOrThumbprint);
            }
            // Both checks must pass; otherwise an ApplicationException reports the certificate's
            // thumbprint.
            if (!certificate.HasPrivateKey || certificate.PrivateKey==null) {
                throw new ApplicationException(string.Format("certificate {0} does not contain private key", certificate.Thumbprint));
            }

            return certificate;
        }

        X509Certificate2 LoadCertificateByThumbprint(string thumbprint) {
            using (X509Store store = new X509Store(this.Store, StoreLocation.CurrentUser))
            {
                // With OpenExistingOnly, Open fails instead of creating the store when it does not
                // exist.
                store.Open(OpenFlags.OpenExistingOnly);
                // Passing validOnly false also matches expired or untrusted certificates; if
                // several match, the first is returned.
                X509Certificate2Collection certificates = store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, validOnly: false);
                if (certificates.Count == 0) {
                    throw new ApplicationException("Cannot find required certificate "+thumbprint);
                }
                return certificates[0];
            }
        }

        private X509Certificate2 LoadCertificateFromString(string certificate) {
            byte[] rawData = Convert.FromBase64String(certificate);
            return new X509Certificate2(rawData);
        }

#endregion

    }
}
