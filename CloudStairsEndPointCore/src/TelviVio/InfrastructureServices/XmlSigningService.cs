/*
 * Signs XML with a certificate's RSA key and checks such signatures. Sign appends a signature
 * element that holds the certificate as the root's last child. Verify looks for it among the
 * root's direct children, checks it against that embedded certificate and returns the certificate.
 * RemoveSignature strips the element to give back the payload.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace TelviVio.InfrastructureServices
{
    public interface IXmlSigningService
    {
        string Sign(string xml, X509Certificate2 author);
        /// <summary>
        /// Returns the signer's certificate; throws when the signature is missing or invalid.
        /// </summary>
        X509Certificate2 Verify(string signedXml);
        string RemoveSignature(string signedXml);
    }

    /// <summary>
    /// Enveloped XML signatures of the whole document, carrying the signer's certificate.
    /// </summary>
    class XmlSigningService : IXmlSigningService
    {
        public string Sign(string xml, X509Certificate2 author)
        {
            var doc = Load(xml);
            var signedXml = new SignedXml(doc) { SigningKey = author.GetRSAPrivateKey() };
            // An empty reference URI covers the whole document. The enveloped transform leaves the
            // signature element itself out of the digest, so appending it afterwards keeps the
            // signature valid.
            var reference = new Reference("");
            reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            signedXml.AddReference(reference);
            var keyInfo = new KeyInfo();
            keyInfo.AddClause(new KeyInfoX509Data(author));
            signedXml.KeyInfo = keyInfo;
            signedXml.ComputeSignature();
            doc.DocumentElement.AppendChild(doc.ImportNode(signedXml.GetXml(), true));
            return doc.OuterXml;
        }

        public X509Certificate2 Verify(string signedXml)
        {
            var doc = Load(signedXml);
            var signatureElement = FindSignature(doc) ?? throw new CryptographicException("XML is not signed");
            var signed = new SignedXml(doc);
            signed.LoadXml(signatureElement);
            X509Certificate2 signer = null;
            // When several X509 data clauses carry certificates, the last such clause wins, and
            // its first certificate is taken.
            foreach (KeyInfoClause clause in signed.KeyInfo)
                if (clause is KeyInfoX509Data data && data.Certificates.Count > 0)
                    signer = (X509Certificate2)data.Certificates[0];
            // With verifySignatureOnly set to true, only the signature is checked against the
            // certificate's public key; the chain and validity dates are not. Whether the returned
            // signer is trusted is left to the caller.
            if (signer == null || !signed.CheckSignature(signer, true))
                throw new CryptographicException("XML signature is not valid");
            return signer;
        }

        public string RemoveSignature(string signedXml)
        {
            var doc = Load(signedXml);
            var signatureElement = FindSignature(doc);
            if (signatureElement != null)
                doc.DocumentElement.RemoveChild(signatureElement);
            return doc.OuterXml;
        }

        private static XmlDocument Load(string xml)
        {
            // Whitespace is kept because any change to text nodes would alter the digest and make
            // verification fail.
            var doc = new XmlDocument { PreserveWhitespace = true };
            doc.LoadXml(xml);
            return doc;
        }

        private static XmlElement FindSignature(XmlDocument doc)
        {
            foreach (XmlNode node in doc.DocumentElement.ChildNodes)
                if (node is XmlElement element && element.LocalName == "Signature" && element.NamespaceURI == SignedXml.XmlDsigNamespaceUrl)
                    return element;
            return null;
        }
    }
}
