using System;
using System.Collections.Generic;

namespace MiteVelToolkit.App
{
    /// <summary>
    /// Resolves the parts a program has composed: by type, by contract name, with metadata, or all
    /// of a kind.
    /// </summary>
    public interface IApplicationService
    {
        T GetInstanceOf<T>();
        T GetInstanceOf<T>(string contractName);
        Lazy<T, TMetadata> GetInstanceOf<T, TMetadata>(string contractName);
        List<T> GetManyInstancesOf<T>();
    }
}
