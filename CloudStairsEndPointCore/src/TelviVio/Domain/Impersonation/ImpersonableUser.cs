/*
 * Wraps an impersonation service so a caller can start impersonation from ImpersonationData and
 * end it by disposing the returned handle. SimpleImpersonationService implements the nested
 * interface.
 */
using System;
namespace TelviVio.Domain.Impersonation
{
    class ImpersonableUser
    {
        internal interface IImpersonationService
        {
            IDisposable Impersonate(ImpersonationData impersonationData);
        }

        private readonly IImpersonationService _impersonationService;

        public ImpersonableUser(IImpersonationService impersonationService)
        {
            _impersonationService = impersonationService;
        }

        public IDisposable Impersonate(ImpersonationData impersonationData)
        {
            return _impersonationService.Impersonate(impersonationData);
        }
    }
}
