using System.Collections.Generic;

namespace CloudStairsFramework.Domain.Environments
{
    /// <summary>
    /// Runs one step. SetSettings comes first with the step's runtime configuration XML and the
    /// local environment's on-premises settings XML; Run returns the step's output.
    /// </summary>
    public interface IEnvironmentRuntime
    {
        string Run(string inputDocument, IDictionary<string, IEnumerable<string>> deploymentConfigs = null, IDictionary<string, object> inputVariables = null, IDictionary<string, object> inputInitVariables = null);
        void SetSettings(string templateSettings, string onPremisesSettings);
    }
}
