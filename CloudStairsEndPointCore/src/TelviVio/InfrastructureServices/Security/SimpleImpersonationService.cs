/*
 * Implements the impersonation interface with the SimpleImpersonation library. It logs on as an
 * interactive logon with the data's domain, user and password, and disposing the returned handle
 * ends the impersonation.
 */
using System;
using TelviVio.Domain.Impersonation;
using SimpleImpersonation;

namespace TelviVio.InfrastructureServices.Security
{
    class SimpleImpersonationService : ImpersonableUser.IImpersonationService
    {
        public IDisposable Impersonate(ImpersonationData impersonationData)
        {
            return Impersonation.LogonUser(impersonationData.Domain, impersonationData.User, impersonationData.Password, LogonType.Interactive);
        }
    }
}
