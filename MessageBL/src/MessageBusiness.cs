using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using MiteVelToolkit.APIs;
using MiteVelToolkit.App;
using MiteVelToolkit.Logger;
using MiteVelToolkit.Plugins;
using MiteVelToolkit.PubSub;

namespace MessageBL
{
    /// <summary>
    /// The message business: a check for new messages reads the feed again (HotTopics) on a thread of
    /// its own and hands the messages read to what shows them (MessagesRead: the message tile and
    /// pages). The shell's status check asks for it, and the tray's hourly timer publishes
    /// -autocheckmessage.
    /// </summary>
    [Export]
    [Export(typeof(IMessageBusiness))]
    [Export(typeof(IModuleInit))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class MessageBusiness : IMessageBusiness, IModuleInit
    {
        private const string AUTO_CHECK_MESSAGE = "-autocheckmessage";

        [Import(AllowDefault = true)]
        private ILogger _logger;

        public event Action<TopicMessage[]> MessagesRead;

        public bool IsInitialized { get; private set; }

        public void ConfigureLocalization()
        {
        }

        public void Initialize()
        {
            IsInitialized = true;
            CrossModuleCommunication<CommandLineParametersXME>.Subscribe(ParseCommandLine);
        }

        public void StartCheckingForNewMessages()
        {
            new Thread(CheckForNewMessages) { IsBackground = true, Name = "Message check" }.Start();
        }

        private void CheckForNewMessages()
        {
            try
            {
                TopicMessage[] messages = new HotTopics().GetTopicMessages();
                Action<TopicMessage[]> read = MessagesRead;
                if (read != null)
                {
                    read(messages);
                }
            }
            catch (Exception ex)
            {
                // The feed's folder can't be written or read: what shows the messages keeps them.
                if (_logger != null)
                {
                    _logger.Log("Message: " + ex.Message, Category.Exception, Priority.Medium);
                }
            }
        }

        private void ParseCommandLine(CommandLineParametersXME xme)
        {
            if (xme.CommandLineParameters.Any(p => string.Equals(p, AUTO_CHECK_MESSAGE, StringComparison.OrdinalIgnoreCase)))
            {
                StartCheckingForNewMessages();
            }
        }
    }
}
