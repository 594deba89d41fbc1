using System.ComponentModel.Composition;
using System.IO;
using MiteVelToolkit.App;
using MiteVelToolkit.CrossProcessCommunication;
using MiteVelToolkit.Localization;

namespace MiteVelToolkit.ShowHelp
{
    public interface ILaunchHelp
    {
        /// <summary>Opens the suite's help at a topic.</summary>
        bool ShowHelp(int topicId);

        /// <summary>Opens a help file at a topic.</summary>
        bool ShowHelp(string helpFilePath, int topicId);
    }

    /// <summary>
    /// Help windows belong to the tray program, which lives as long as the session: the file and
    /// topic are sent to it as "/ShowHelp+file+topic", which it opens with the Windows help
    /// viewer. The suite's own help is Help.chm in the language folder.
    /// </summary>
    [Export(typeof(ILaunchHelp))]
    public class LaunchHelp : ILaunchHelp
    {
        public const string HELP_FILE_NAME = "Help.chm";

        public bool ShowHelp(int topicId)
        {
            return ShowHelp(Path.Combine(new LocalizationSupport().GetLangPath(), HELP_FILE_NAME), topicId);
        }

        public bool ShowHelp(string helpFilePath, int topicId)
        {
            if (string.IsNullOrEmpty(helpFilePath) || !File.Exists(helpFilePath))
            {
                return false;
            }
            string command = topicId > 0
                ? string.Format("/ShowHelp+{0}+{1}", helpFilePath, topicId)
                : string.Format("/ShowHelp+{0}", helpFilePath);
            new CrossProcessCommunicationProxy().SendCommand(VCHostProcess.TRAY, new[] { command });
            return true;
        }
    }
}
