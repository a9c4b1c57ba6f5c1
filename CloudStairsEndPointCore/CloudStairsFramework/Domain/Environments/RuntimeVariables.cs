using System.Collections.Generic;
using System.Linq;

namespace CloudStairsFramework.Domain.Environments
{
    public static class RuntimeVariables
    {
        /// <summary>
        /// A step's init variables, then its variables, as IEnvironmentRuntime.Run receives them;
        /// a null dictionary counts as empty.
        /// </summary>
        public static IEnumerable<KeyValuePair<string, object>> InitThenInput(IDictionary<string, object> inputInitVariables, IDictionary<string, object> inputVariables)
        {
            return (inputInitVariables ?? new Dictionary<string, object>()).Concat(inputVariables ?? new Dictionary<string, object>());
        }
    }
}
