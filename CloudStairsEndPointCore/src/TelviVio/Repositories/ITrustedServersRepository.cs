/*
 * Contract returning trusted server thumbprints as a sequence of strings.
 */
using System.Collections.Generic;
using TelviVio.Domain;

namespace TelviVio.Repositories
{
    internal interface ITrustedServersRepository
    {
        IEnumerable<string> Thumbprints();
    }
}
