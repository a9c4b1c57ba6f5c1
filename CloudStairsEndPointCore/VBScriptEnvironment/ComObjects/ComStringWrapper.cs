using System.Runtime.InteropServices;

namespace VBScriptEnvironment.ComObjects
{
    /// <summary>
    /// A string handed to a script as a COM object; the script reads it through Value.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDispatch)]
    public class ComStringWrapper
    {
        public ComStringWrapper(string value)
        {
            Value = value;
        }

        public string Value { get; }

        public override string ToString()
        {
            return Value;
        }
    }
}
