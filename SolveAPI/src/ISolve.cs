using System;
using System.Collections.Generic;
using SolveAPI.Entities;

namespace SolveAPI
{
    public delegate void VCCFinishEventHandler();

    /// <summary>
    /// The troubleshooter hub's business layer: Windows' troubleshooters by category, running one,
    /// and the hub's quick links (the control center, support, the manual).
    /// </summary>
    public interface ISolve
    {
        /// <summary>Raised when the control center started by LaunchVCC has closed.</summary>
        event VCCFinishEventHandler VCCFinishEvent;

        /// <summary>The categories that have troubleshooters on this machine.</summary>
        List<TroubleshooterCategory> GetCategories();

        List<TroubleshooterEntity> GetEntitiesForCategory(TroubleshooterCategory category);

        /// <summary>
        /// Runs a troubleshooter and calls completed, if given, when it ends; interactive runs it
        /// with its own window.
        /// </summary>
        void ExecuteTroubleshooterAsync(TroubleshooterEntity entity, Action<TroubleshooterEntity> completed, bool interactive);

        /// <summary>Forgets the troubleshooters suggested after the last run.</summary>
        void ClearPostList();

        void UpdateOCAFiles();
        void RunFlightDataRecorder();
        bool IsVCCInstalled();
        void LaunchVCC();
        bool IsPELVOVANManualVisible();
        bool IsSupportVisible();
        void LaunchSupport();
    }
}
