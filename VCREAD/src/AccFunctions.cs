using MiteVelToolkit.ShowHelp;

namespace VCREAD
{
    /// <summary>
    /// The window helpers of SelfHealUpdate's AccFunctions (software rendering, SetWindowPos), whose
    /// file this program compiles too, and the wizard's help.
    /// </summary>
    class AccFunctions : SelfHealUpdate.AccFunctions
    {
        /// <summary>Opens the suite's help at the topic, through the framework's help launcher.</summary>
        public void ShowHelp(int topicId)
        {
            ILaunchHelp launchHelp = ApplicationService.GetInstanceOf<ILaunchHelp>();
            if (launchHelp != null)
                launchHelp.ShowHelp(topicId);
        }
    }
}
