/*
 * Single key/value pair, used as the serializable element of GenericMappings lists.
 */
namespace CloudStairsEndPointCore.Domain.DataMapping
{
    public class GenericMapping<A,B>
    {
        public A Key { get; set; }
        public B Value { get; set; }
    }
}
