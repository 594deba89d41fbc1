/*
 * Opens the messages page when the shell passes a command line that asks for it. Initialize
 * subscribes to the command-line message, and each parameter that names the page navigates to the
 * MessageView instance the application service returns.
 */
using System.ComponentModel.Composition;
using MessagePL.View;
using MiteVelToolkit.App;
using MiteVelToolkit.Plugins;
using MiteVelToolkit.PubSub;

namespace MessagePL
{
    /// <summary>
    /// The message plug-in's module: the shell started with ViewMessages (a message toast's or
    /// the tray menu's action) opens the messages page.
    /// </summary>
    [Export(typeof(IModuleInit))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class MessageModule : IModuleInit
    {
        private const string COMMAND_PARAM_MESSAGES = "viewmessages";

        public void Initialize()
        {
            IsInitialized = true;
            // Delivered on the UI thread, so the page navigation also happens there.
            CrossModuleCommunication<CommandLineParametersXME>.Subscribe(OnCommandLine, DispatchThread.UI);
        }

        public void ConfigureLocalization()
        {
        }

        public bool IsInitialized { get; set; }

        public static void ShowPage<T>()
            where T : IPlugin
        {
            T page = AppCore.ApplicationService.GetInstanceOf<T>();
            // When no instance is registered, nothing happens.
            if (page != null)
            {
                page.NavigateToView();
            }
        }

        private static void OnCommandLine(CommandLineParametersXME xme)
        {
            foreach (string parameter in xme.CommandLineParameters)
            {
                // Case and leading dashes are ignored, so "-ViewMessages" and "--viewmessages"
                // both match; each matching parameter navigates again.
                if (parameter.ToLowerInvariant().TrimStart('-') == COMMAND_PARAM_MESSAGES)
                {
                    ShowPage<MessageView>();
                }
            }
        }
    }
}
