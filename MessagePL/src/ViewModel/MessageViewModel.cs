using System;
using System.ComponentModel.Composition;
using System.Threading;
using MessageBL;
using MiteVelToolkit;
using MiteVelToolkit.APIs;
using MiteVelToolkit.BaseClasses;
using MiteVelToolkit.Logger;
using MiteVelToolkit.Plugins;

namespace MessagePL.ViewModel
{
    /// <summary>
    /// The messages the pages and the live tile show: the hot topics of this model and region
    /// (MessageBL), read in the background when the view model is made and again at each check for
    /// new messages. Shared by the pages and the tile.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class MessageViewModel : BaseViewModel, ILivePluginViewModel
    {
        private TopicMessage[] _messages = new TopicMessage[0];
        private string _filterPluginTitle;
        private double _tbWidth;

        [Import(AllowDefault = true)]
        private ILaunchBrowser _launchBrowser;

        [Import(AllowDefault = true)]
        private ILogger _logger;

        public MessageViewModel()
        {
            var loader = new Thread(LoadMessages) { IsBackground = true, Name = "Message feed" };
            loader.Start();
        }

        /// <summary>The message business: the messages its checks read are shown.</summary>
        [Import(AllowDefault = true)]
        public MessageBusiness Business
        {
            set
            {
                if (value != null)
                {
                    value.MessagesRead += messages => Messages = messages;
                }
            }
        }

        /// <summary>The messages page, which the live tile opens.</summary>
        [Import("MessageContentView", AllowDefault = true)]
        public Lazy<IPlugin, IPluginMetadata> Plugin { get; set; }

        public TopicMessage[] Messages
        {
            get { return _messages; }
            private set
            {
                _messages = value;
                OnPropertyChanged("Messages");
                OnPropertyChanged("HasNoMessages");
            }
        }

        public bool HasNoMessages
        {
            get { return _messages.Length == 0; }
        }

        public string FilterPluginTitle
        {
            get { return _filterPluginTitle; }
            set
            {
                _filterPluginTitle = value;
                OnPropertyChanged("FilterPluginTitle");
            }
        }

        /// <summary>The width of the message column, so that its text wraps there.</summary>
        public double TBWidth
        {
            get { return _tbWidth; }
            set
            {
                _tbWidth = value;
                OnPropertyChanged("TBWidth");
            }
        }

        public bool IsSelected { get; set; }

        /// <summary>A message's link opens in the user's browser.</summary>
        public void OnLinkNav(string uri)
        {
            if (_launchBrowser != null)
            {
                _launchBrowser.LaunchBrowser(uri);
            }
        }

        private void LoadMessages()
        {
            try
            {
                Messages = new HotTopics().GetTopicMessages();
            }
            catch (Exception ex)
            {
                // The feed's folder can't be written or read: the pages stay empty.
                if (_logger != null)
                {
                    _logger.Log("Message: " + ex.Message, Category.Exception, Priority.Medium);
                }
            }
        }
    }
}
