namespace TelviVio.Repositories.SigningConfig
{
    /// <summary>
    /// One more trusted author given by the caller: a Base64 certificate, or null for none.
    /// </summary>
    public class CustomTrustedAuthor
    {
        public string Certificate { get; set; }
    }
}
