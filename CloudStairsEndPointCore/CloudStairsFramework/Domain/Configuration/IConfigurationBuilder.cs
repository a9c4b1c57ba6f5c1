/*
 * A named, described configuration that reads itself from XML and writes itself back.
 */
namespace CloudStairsFramework.Domain.Configuration
{
    public interface IConfigurationBuilder
    {
        string Name { get; }
        string Description { get; }
        void FromXml(string xml);
        string ToXml();
    }
}
