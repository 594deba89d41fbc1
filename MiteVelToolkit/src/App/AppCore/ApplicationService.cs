/*
 * Forwards each lookup to the IApplicationService in AppCore, which is read anew at every call, so
 * it must be set before the first one.
 */
using System;
using System.Collections.Generic;

namespace MiteVelToolkit.App.AppCore
{
    /// <summary>
    /// Static access to AppCore.ApplicationService, for code that imports the AppCore namespace and
    /// calls ApplicationService.GetInstanceOf directly.
    /// </summary>
    public static class ApplicationService
    {
        public static T GetInstanceOf<T>()
        {
            return AppCore.ApplicationService.GetInstanceOf<T>();
        }

        public static T GetInstanceOf<T>(string contractName)
        {
            return AppCore.ApplicationService.GetInstanceOf<T>(contractName);
        }

        /// <summary>
        /// With ContainerApplicationService, this is the first matching export, not yet created, or
        /// null when none matches.
        /// </summary>
        public static Lazy<T, TMetadata> GetInstanceOf<T, TMetadata>(string contractName)
        {
            return AppCore.ApplicationService.GetInstanceOf<T, TMetadata>(contractName);
        }

        public static List<T> GetManyInstancesOf<T>()
        {
            return AppCore.ApplicationService.GetManyInstancesOf<T>();
        }
    }
}
