/*
 * Supplies the certificates of the signers counted as trusted.
 */
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace TelviVio.Repositories
{
    public interface ITrustedAuthorsRepository
    {
        IEnumerable<X509Certificate2> GetTrustedAuthors();
    }
}
