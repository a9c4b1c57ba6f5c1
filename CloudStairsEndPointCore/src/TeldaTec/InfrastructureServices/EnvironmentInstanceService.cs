/*
 * Maps environment type names to factory constructors and returns a new factory for each request.
 * The keys are the simple assembly names of the four runtime types, so a caller's string must
 * match one of those names exactly. GetEnvironmentTypes reports the same keys.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using CloudStairsFramework.Domain.Environments;
using CloudStairsEndPointCore.Infrastructure;

using VBScriptEnvironment;
using MsSqlEnvironment;
using SysEnvironment;
using NetAssemblyEnvironment;

namespace TeldaTec.InfrastructureServices
{
    class EnvironmentInstanceService : IEnvironmentInstanceService
    {
        /// <summary>
        /// Each entry holds a constructor delegate, not an instance, so every GetEnvironmentFactory
        /// call builds a new factory.
        /// </summary>
        private Dictionary<string, Func<IEnvironmentFactory>> _runtimeFactories = new Dictionary<string, Func<IEnvironmentFactory>>(){
            { 
                typeof(VBScriptRuntime).Assembly.GetName().Name,   
                () => new VBScriptFactory()
            },
            { 
                typeof(MsSqlRuntime).Assembly.GetName().Name,   
                () => new MsSqlFactory()
            },
            { 
                typeof(SysRuntime).Assembly.GetName().Name,   
                () => new SysFactory()
            },
            { 
                typeof(NetAssemblyRuntime).Assembly.GetName().Name,   
                () => new NetAssemblyFactory()
            },
        };

        public IEnumerable<string> GetEnvironmentTypes()
        {
            return _runtimeFactories.Select(f => f.Key);
        }

        public IEnvironmentFactory GetEnvironmentFactory(string environmentType)
        {
            // Blank input fails with ArgumentException before the lookup. An unknown name fails
            // with ArgumentOutOfRangeException. Matching is case-sensitive because the dictionary
            // uses the default string comparer.
            if (string.IsNullOrWhiteSpace(environmentType))
                throw new ArgumentException("environmentType is blank or null");

            if (!_runtimeFactories.ContainsKey(environmentType))
                throw new ArgumentOutOfRangeException("environment not found: " + environmentType);

            return _runtimeFactories[environmentType]();
        }
    }
}
