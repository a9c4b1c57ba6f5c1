// Stand-in for System.Management (WMI, Windows only): answers the one query the running-workers
// repository makes, "SELECT CommandLine FROM Win32_Process WHERE ProcessId = N", from
// /proc/N/cmdline (arguments joined by spaces).
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementBaseObject
    {
        private readonly Dictionary<string, object> _properties;

        internal ManagementBaseObject(Dictionary<string, object> properties) { _properties = properties; }

        public object this[string propertyName] => _properties[propertyName];
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly List<ManagementBaseObject> _objects;

        internal ManagementObjectCollection(List<ManagementBaseObject> objects) { _objects = objects; }

        public IEnumerator GetEnumerator() => _objects.GetEnumerator();
        public void Dispose() { }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        private static readonly Regex CommandLineQuery = new Regex(
            @"^\s*SELECT\s+CommandLine\s+FROM\s+Win32_Process\s+WHERE\s+ProcessId\s*=\s*(\d+)\s*$", RegexOptions.IgnoreCase);

        private readonly string _query;

        public ManagementObjectSearcher(string queryString) { _query = queryString; }

        public ManagementObjectCollection Get()
        {
            var match = CommandLineQuery.Match(_query);
            // Any query other than the CommandLine one throws NotSupportedException in this stub,
            // unlike WMI, which runs general WQL queries.
            if (!match.Success)
                throw new NotSupportedException("Query not supported: " + _query);
            var objects = new List<ManagementBaseObject>();
            var path = "/proc/" + match.Groups[1].Value + "/cmdline";
            if (File.Exists(path))
            {
                var commandLine = File.ReadAllText(path).TrimEnd('\0').Replace('\0', ' ');
                objects.Add(new ManagementBaseObject(new Dictionary<string, object> { { "CommandLine", commandLine.Length == 0 ? null : commandLine } }));
            }
            return new ManagementObjectCollection(objects);
        }

        public void Dispose() { }
    }
}
