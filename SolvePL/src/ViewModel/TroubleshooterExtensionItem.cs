/*
 * Plain holder for a topic, its description and the command that runs it, with no logic of its
 * own.
 */
using System.ComponentModel.Composition;
using System.Windows.Input;

namespace SolvePL.ViewModel
{
    public class TroubleshooterExtensionItem
    {
        #region Public Properties

        public string Topic { get; set; }
        public string Description { get; set; }
        public ICommand ExecuteTopic { get; set; }

        #endregion
    }
}
