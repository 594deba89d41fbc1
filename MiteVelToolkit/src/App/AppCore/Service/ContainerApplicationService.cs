using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.Linq;

namespace MiteVelToolkit.App.AppCore.Service
{
    /// <summary>
    /// The application service of a program built on BaseBootstrapper: it resolves exports from the
    /// program's composition container. A missing export gives null (or default), since callers
    /// check for null rather than catch.
    /// </summary>
    public class ContainerApplicationService : IApplicationService
    {
        private readonly CompositionContainer _container;

        public ContainerApplicationService(CompositionContainer container)
        {
            _container = container;
        }

        public T GetInstanceOf<T>()
        {
            return _container.GetExportedValueOrDefault<T>();
        }

        public T GetInstanceOf<T>(string contractName)
        {
            return _container.GetExportedValueOrDefault<T>(contractName);
        }

        public Lazy<T, TMetadata> GetInstanceOf<T, TMetadata>(string contractName)
        {
            return _container.GetExports<T, TMetadata>(contractName).FirstOrDefault();
        }

        public List<T> GetManyInstancesOf<T>()
        {
            return _container.GetExportedValues<T>().ToList();
        }
    }
}
