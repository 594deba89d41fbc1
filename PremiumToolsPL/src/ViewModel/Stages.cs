/*
 * Numbers the successive stages of a flow, from choosing drives through options to results.
 */
using System.ComponentModel.Composition;

using MiteVelToolkit.App;
using MiteVelToolkit.APIs;
using MiteVelToolkit.App.AppCore;
using MiteVelToolkit.Logger;
using MiteVelToolkit.Localization;
using MiteVelToolkit.BaseClasses;
using System.Windows;
using System.Windows.Threading;
using MiteVelToolkit;
using MiteVelToolkit.PubSub;


namespace PremiumToolsPL.ViewModel
{
    enum Stages
    {
        /// <summary>
        /// Starting at 1 makes SelectOptions 2 and OptimizeResults 3.
        /// </summary>
        SelectDrives = 1,
        SelectOptions,
        OptimizeResults,
    }
}
