using System.Security.Cryptography.X509Certificates;

namespace TelviVio.Repositories
{
    public interface IDefaultAuthorRepository
    {
        /// <summary>
        /// The certificate, with its private key, that signs what this side sends.
        /// </summary>
        X509Certificate2 GetDefaultAuthor();
    }
}
