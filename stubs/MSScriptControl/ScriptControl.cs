// Stand-in for the Microsoft Script Control (a Windows COM VBScript engine), used off Windows.
// It keeps the code added to it and knows the procedures that code declares, with their
// parameters, but it cannot execute VBScript: running a declared procedure with the right number
// of arguments returns Empty (null); an undeclared procedure or a wrong argument count raises,
// as the real engine does.
namespace MSScriptControl
{
    using System;
    using System.Collections.Generic;
    using System.Text.RegularExpressions;

    public class ScriptControl
    {
        private static readonly Regex Declaration = new Regex(
            @"^\s*(?:(?:Public|Private)\s+)?(?:Function|Sub)\s+(\w+)\s*(?:\(([^)]*)\))?",
            RegexOptions.IgnoreCase | RegexOptions.Multiline);

        private readonly Dictionary<string, int> _procedures = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        public int Timeout { get; set; }
        public bool AllowUI { get; set; }
        public string Language { get; set; }
        public string Code { get; private set; } = "";

        public void AddCode(string Code)
        {
            foreach (Match match in Declaration.Matches(Code))
            {
                var parameters = match.Groups[2].Value.Trim();
                _procedures[match.Groups[1].Value] = parameters.Length == 0 ? 0 : parameters.Split(',').Length;
            }
            this.Code += Code + Environment.NewLine;
        }

        public object Run(string ProcedureName, ref object[] Parameters)
        {
            if (!_procedures.TryGetValue(ProcedureName, out var parameterCount))
                throw new MissingMethodException("Procedure not defined: " + ProcedureName);
            if (parameterCount != Parameters.Length)
                throw new ArgumentException("Wrong number of arguments: " + ProcedureName);
            return null;
        }
    }
}
