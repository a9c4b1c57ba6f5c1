/*
 * Models one task step: its environment type, name, input variables and the assemblies it carries
 * as BASE64 strings. TaskStepAssemblies funnels every way of adding an assembly into one list: a
 * path is read into bytes, the bytes are encoded to BASE64, and the string is appended. TaskStep
 * builds its assembly holder at once. It asks the environment factory for the runtime config
 * builder, and the input document factory for its input document, only when those properties are
 * first read.
 */
using System;
using System.Collections.Generic;
using CloudStairsEndPointCore.Infrastructure;
using CloudStairsFramework.Domain.Configuration;

namespace EvbeDor.Model.Designer.Steps
{
    public class TaskStepAssemblies
    {
        internal TaskStepAssemblies()
        {
            Files = new List<string>();
        }

        public void AddFromPath(string assemblyPath)
        {
            if (string.IsNullOrEmpty(assemblyPath))
            {
                throw new ArgumentException(nameof(assemblyPath));
            }

            // Reads the whole file into memory; a missing or unreadable file throws from
            // File.ReadAllBytes before anything is added.
            byte[] assemblyBinary = System.IO.File.ReadAllBytes(assemblyPath);

            AddFromBinary(assemblyBinary);
        }

        public void AddFromBinary(byte[] assemblyBinary)
        {
            if (assemblyBinary == null)
            {
                throw new ArgumentException(nameof(assemblyBinary));
            }

            // An empty array encodes to an empty string, which AddFromBase64String then rejects
            // with ArgumentException.
            string assemblyBase64 = Convert.ToBase64String(assemblyBinary);

            AddFromBase64String(assemblyBase64);
        }

        public void AddFromBase64String(string assemblyBase64)
        {
            if (string.IsNullOrEmpty(assemblyBase64))
            {
                throw new ArgumentException(nameof(assemblyBase64));
            }

            Files.Add(assemblyBase64);
        }

        /// <summary>
        /// List of environment assemblies in binary form (BASE64)
        /// </summary>
        public List<string> Files { get; private set; }
    }

    public class TaskStep : Entity
    {
        private readonly Lazy<IConfigurationBuilder> _runtimeConfigBuilder;
        private readonly Lazy<InputDocument> _inputDocument;

        internal TaskStep(IEnvironmentInstanceService instanceService, Func<string, InputDocument> inputDocumentFactory, Func<TaskStepAssemblies> taskStepAssembliesFactory, string type)
        {
            Type = type;

            TypeAssemblies = taskStepAssembliesFactory();

            // The same type string names the environment for both the runtime config builder and
            // the input document.
            _runtimeConfigBuilder = new Lazy<IConfigurationBuilder>(() => { return instanceService.GetEnvironmentFactory(type).RuntimeConfigBuilder(); });

            _inputDocument = new Lazy<InputDocument>(() => { return inputDocumentFactory(type); });
        }

        public IConfigurationBuilder RuntimeConfig { get { return _runtimeConfigBuilder.Value; } }

        public InputDocument InputDocument { get { return _inputDocument.Value; } }

        public string Type { get; private set; }

        public string Name { get; set; }

        public TaskStepAssemblies TypeAssemblies { get; private set; }

        /// <summary>
        /// Name of variables to be used as input
        /// </summary>
        public List<string> InputInitVariables { get; private set; } = new List<string>();

        /// <summary>
        /// Name of variables to be used as input
        /// </summary>
        public List<string> InputVariables { get; private set; } = new List<string>();
    }
}
