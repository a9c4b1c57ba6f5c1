/*
 * Data holder for one step of a task template: its identifier, environment type, runtime
 * configuration XML, assemblies, input document and input variables. The parameterless constructor
 * leaves every property null, while the three-argument one rejects null arguments and starts an
 * empty assembly list.
 */
using System;
using System.Collections.Generic;

namespace CloudStairsEndPointCore.Domain.BusinessTasks.PersistenceModel
{
    public class StepRuntimeTemplate
    {
        /// <summary>
        /// EnvironmentAssemblies and both variable lists stay null here, so callers must assign
        /// them before adding items.
        /// </summary>
        public StepRuntimeTemplate()
        {
        }

        public StepRuntimeTemplate(string stepId, string environmentName, string environmentRuntimeConfig)
        {
            if (stepId == null) throw new ArgumentNullException("stepId");
            if (environmentName == null) throw new ArgumentNullException("environmentName");
            if (environmentRuntimeConfig == null) throw new ArgumentNullException("environmentRuntimeConfig");
            StepId = stepId;
            // The environmentName argument is stored as EnvironmentType.
            EnvironmentType = environmentName;
            EnvironmentRuntimeConfigXml = environmentRuntimeConfig;
            EnvironmentAssemblies = new List<string>();
        }

        public string StepId { get; set; }
        public string EnvironmentType { get; set; }
        public List<string> EnvironmentAssemblies { get; set; }
        public string EnvironmentRuntimeConfigXml { get; set; }
        public InputDocument InputDocument { get; set; }
        public List<string> InputInitVariables { get; set; }
        public List<string> InputVariables { get; set; }

        public string Name { get; set; }
        public string Description { get; set; }
    }
}
