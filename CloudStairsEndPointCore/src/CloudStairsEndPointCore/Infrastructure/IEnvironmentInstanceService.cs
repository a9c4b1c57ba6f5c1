/*
 * Contract listing the available environment type names and giving the environment factory for a
 * chosen type.
 */
using System.Collections.Generic;
using CloudStairsFramework.Domain.Environments;

namespace CloudStairsEndPointCore.Infrastructure
{
    internal interface IEnvironmentInstanceService
    {
        IEnumerable<string> GetEnvironmentTypes();
        IEnvironmentFactory GetEnvironmentFactory(string environmentType);
    }
}
