/*
 * Provides MEF-exported modules for a plug-in harness: one records each step it goes through, in
 * order, into a List<string> kept in AppCore.PropertyBag under "HarnessSample", one throws from
 * Initialize, and one class is exported only under a contract name. The recording module needs
 * that list stored in the property bag before its first step, because every step reads it through
 * a cast. After Initialize it keeps adding an entry for each plug-in-load and command-line message
 * it receives.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using MiteVelToolkit.App;
using MiteVelToolkit.Plugins;
using MiteVelToolkit.PubSub;

namespace HarnessSampleBL
{
    /// <summary>
    /// Writes each step it sees into AppCore.PropertyBag["HarnessSample"], in order.
    /// </summary>
    [Export(typeof(IModuleInit))]
    public class SampleModule : IModuleInit
    {
        public bool IsInitialized { get; private set; }

        private static List<string> Steps
        {
            get { return (List<string>)AppCore.PropertyBag["HarnessSample"]; }
        }

        public void ConfigureLocalization()
        {
            // The entry includes the host kind, so the list shows which host the localization step
            // ran under.
            Steps.Add("localization:" + AppCore.HostProcess);
        }

        public void Initialize()
        {
            Steps.Add("initialize");
            IsInitialized = true;
            // An initialized event is recorded as "loaded:initialized"; any other load message is
            // recorded by its EventTarget.
            CrossModuleCommunication<PluginLoadXME>.Subscribe(x => Steps.Add("loaded:" + (x.InitializedEvent ? "initialized" : x.EventTarget)));
            // The parameters are joined with single spaces, so "-a -b" gives "command line:-a -b".
            CrossModuleCommunication<CommandLineParametersXME>.Subscribe(x => Steps.Add("command line:" + string.Join(" ", x.CommandLineParameters)));
        }
    }

    /// <summary>A module that fails to start: the others must start all the same.</summary>
    [Export(typeof(IModuleInit))]
    public class FailingModule : IModuleInit
    {
        /// <summary>
        /// IsInitialized is always false, since Initialize never succeeds.
        /// </summary>
        public bool IsInitialized { get { return false; } }

        public void ConfigureLocalization()
        {
        }

        public void Initialize()
        {
            throw new InvalidOperationException("this module never starts");
        }
    }

    /// <summary>
    /// Exported only by contract name, so it can be found only by that name and not by its type.
    /// </summary>
    [Export("HarnessSample.Greeting")]
    public class Greeting
    {
    }
}
