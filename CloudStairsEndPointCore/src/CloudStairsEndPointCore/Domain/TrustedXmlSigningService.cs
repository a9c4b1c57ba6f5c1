using System;
using System.Linq;
using TelviVio.InfrastructureServices;
using TelviVio.Repositories;

namespace CloudStairsEndPointCore.Domain
{
    /// <summary>
    /// Signs XML as the default author and accepts only XML whose signature is valid and whose
    /// signer is one of the trusted authors.
    /// </summary>
    public class TrustedXmlSigningService
    {
        private readonly IDefaultAuthorRepository _defaultAuthorRepository;
        private readonly ITrustedAuthorsRepository _trustedAuthorsRepository;
        private readonly IXmlSigningService _xmlSigningService;

        public TrustedXmlSigningService(IDefaultAuthorRepository defaultAuthorRepository, ITrustedAuthorsRepository trustedAuthorsRepository, IXmlSigningService xmlSigningService)
        {
            _defaultAuthorRepository = defaultAuthorRepository;
            _trustedAuthorsRepository = trustedAuthorsRepository;
            _xmlSigningService = xmlSigningService;
        }

        public string SignXml(string xml)
        {
            return _xmlSigningService.Sign(xml, _defaultAuthorRepository.GetDefaultAuthor());
        }

        /// <summary>
        /// Throws when the signature is missing or broken, or the signer is not trusted.
        /// </summary>
        public void VerifyXml(string xml)
        {
            var signer = _xmlSigningService.Verify(xml);
            if (!_trustedAuthorsRepository.GetTrustedAuthors().Any(a => a.Thumbprint == signer.Thumbprint))
                throw new UnauthorizedAccessException("XML is signed by an untrusted author: " + signer.Subject);
        }

        /// <summary>
        /// Verifies as VerifyXml does, then returns the XML without its signature.
        /// </summary>
        public string ToVerifiedXml(string signedXml)
        {
            VerifyXml(signedXml);
            return _xmlSigningService.RemoveSignature(signedXml);
        }
    }
}
