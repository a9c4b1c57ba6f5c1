namespace CloudStairsMessaging.InfrastructureServices.Security
{
    /// <summary>
    /// Registered by the client; nothing in the shipped code calls it yet.
    /// </summary>
    public class EncryptDescryptService
    {
    }
}
