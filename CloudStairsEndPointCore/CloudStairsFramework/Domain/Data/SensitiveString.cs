namespace CloudStairsFramework.Domain.Data
{
    /// <summary>
    /// A secret read from settings. The text is kept as given.
    /// </summary>
    public class SensitiveString
    {
        private string _value;

        public SensitiveString ReadString(string text)
        {
            _value = text;
            return this;
        }

        public override string ToString()
        {
            return _value;
        }
    }
}
