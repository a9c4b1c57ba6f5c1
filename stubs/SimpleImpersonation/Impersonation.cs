// Stand-in for the SimpleImpersonation package (Windows logon, not served for this build):
// LogonUser returns a handle and changes no identity.
using System;

namespace SimpleImpersonation
{
    public enum LogonType
    {
        Interactive = 2
    }

    public sealed class Impersonation : IDisposable
    {
        private Impersonation(string domain, string username)
        {
            Domain = domain;
            Username = username;
        }

        public string Domain { get; }
        public string Username { get; }

        public static Impersonation LogonUser(string domain, string username, string password, LogonType logonType)
        {
            return new Impersonation(domain, username);
        }

        public void Dispose()
        {
        }
    }
}
