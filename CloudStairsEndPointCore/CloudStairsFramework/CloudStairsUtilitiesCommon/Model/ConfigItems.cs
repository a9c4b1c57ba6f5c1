/*
 * Base for an enumerable collection of T: subclasses supply the generic enumerator, and the
 * non-generic one forwards to it.
 */
using System.Collections;
using System.Collections.Generic;

namespace CloudStairsUtilitiesCommon.Model
{
    public abstract class ConfigItems<T> : IEnumerable<T>
    {
        public abstract IEnumerator<T> GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
