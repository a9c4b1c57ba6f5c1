namespace CloudStairsEndPointCore.Domain.DataMapping
{
    /// <summary>
    /// Generic mapping
    /// </summary>
    public class Mapping : GenericMapping<string, string>
    {
    }
}
