/*
 * Supplies the certificates counted as trusted signers. Each file in the storage's TrustedAuthors
 * folder is read as one certificate, in file name order. A Base64 custom certificate, when one is
 * set, is added last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using TeldaTec.Repositories.SigningConfig;
using TelviVio.Repositories.SigningConfig;

namespace TelviVio.Repositories
{
    /// <summary>
    /// The certificates stored in the TrustedAuthors folder of the storage, plus the custom trusted
    /// author when one is set.
    /// </summary>
    class FsTrustedAuthorsRepository : ITrustedAuthorsRepository
    {
        public const string Folder = "TrustedAuthors";

        private readonly IPersistedStorage _storage;
        private readonly CustomTrustedAuthor _customTrustedAuthor;

        public FsTrustedAuthorsRepository(IPersistedStorage storage, CustomTrustedAuthor customTrustedAuthor)
        {
            _storage = storage;
            _customTrustedAuthor = customTrustedAuthor;
        }

        public IEnumerable<X509Certificate2> GetTrustedAuthors()
        {
            // The folder is read again on every call. A missing folder gives an empty list.
            var certificates = _storage.ReadAll(Folder).Select(X509CertificateLoader.LoadCertificate).ToList();
            // A null holder, or an empty or whitespace string, adds nothing. Any other text must
            // be valid Base64, or FromBase64String throws.
            if (!string.IsNullOrWhiteSpace(_customTrustedAuthor?.Certificate))
                certificates.Add(X509CertificateLoader.LoadCertificate(Convert.FromBase64String(_customTrustedAuthor.Certificate)));
            return certificates;
        }
    }
}
