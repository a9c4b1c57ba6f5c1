/*
 * Reads a Windows user name and password out of settings XML and builds ImpersonationData, whose
 * constructor splits the name into domain and user. BuildFromXml finds the elements whose text
 * names each setting, reads the sibling ValueAsString through SensitiveString, and passes the
 * results to the injected factory delegate. It returns null for blank input or when no user name
 * is found.
 */
using System;
using System.Xml.Linq;
using System.Xml.XPath;
using CloudStairsFramework.Domain.Data;

namespace TelviVio.Domain.Impersonation
{
    class ImpersonationDataFactory
    {
        private readonly ImpersonationData.Factory _impersonationDataFactory;

        public ImpersonationDataFactory(ImpersonationData.Factory impersonationDataFactory)
        {
            _impersonationDataFactory = impersonationDataFactory;
        }

        public ImpersonationData BuildFromXml(string xmlString)
        {
            if(String.IsNullOrWhiteSpace(xmlString))
            {
                return null;
            }

            var doc = XDocument.Parse(xmlString);

            var user = "";
            var password = "";
            // Finds any element whose text equals the key, then looks beside it for ValueAsString;
            // the null-conditional chain yields null when any piece is missing.
            var userNameNode = doc.XPathSelectElement("//*[text()='RuntimeWindowsUserName']");
            var userXml = userNameNode?.Parent?.XPathSelectElement("./ValueAsString")?.Value;
            if(userXml != null)
            {
                user = new SensitiveString().ReadString(userXml).ToString();
            }

            var passwordNode = doc.XPathSelectElement("//*[text()='RuntimeWindowsUserPassword']");
            var passwordXml = passwordNode?.Parent?.XPathSelectElement("./ValueAsString")?.Value;
            if(passwordXml != null)
            {
                password = new SensitiveString().ReadString(passwordXml).ToString();
            }

            // A password without a user gives null, while a user without a password gets an empty
            // password.
            if (String.IsNullOrEmpty(user))
            {
                return null;
            }

            return _impersonationDataFactory(user, password??"");
        }
    }

    class ImpersonationData
    {
        public ImpersonationData(string name, string password)
        {
            // Greedy optional prefix up to the last backslash: "a\b\c" gives Domain "a\b" and User
            // "c", while "c" alone gives an empty Domain.
            var domainAndUser = new System.Text.RegularExpressions.Regex(@"((.*)\\){0,1}(.*)");
            var match = domainAndUser.Match(name);

            Domain = match.Groups[2].Value;
            User = match.Groups[3].Value;

            Password = password;
        }

        public string User { get; }
        public string Domain { get; }
        public string Password { get; }

        public delegate ImpersonationData Factory(string name, string password);
    }
}
