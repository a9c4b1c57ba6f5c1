/*
 * Enumerates the environment types the instance service reports, wrapping each name with the
 * injected factory. Nothing is cached: every enumeration calls GetEnvironmentTypes again and
 * yields new EnvironmentType objects, so two passes may differ if the service's list changes.
 */
using System;
using System.Collections.Generic;
using CloudStairsEndPointCore.Infrastructure;
using CloudStairsUtilitiesCommon.Model;

namespace EvbeDor.Model.Designer.Types
{
    public class EnvironmentTypes : ConfigItems<EnvironmentType>
    {
        private IEnvironmentInstanceService _instanceService;

        private Func<string, EnvironmentType> _environmentTypeFactory;
        
        internal EnvironmentTypes(IEnvironmentInstanceService instanceService, Func<string, EnvironmentType> environmentTypeFactory)
        {
            _instanceService = instanceService;
            _environmentTypeFactory = environmentTypeFactory;
        }

        public override IEnumerator<EnvironmentType> GetEnumerator()
        {
            foreach (var type in _instanceService.GetEnvironmentTypes())
            {
                yield return _environmentTypeFactory(type);
            }
        }
    }
}
