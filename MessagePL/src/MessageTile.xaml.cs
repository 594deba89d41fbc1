/*
 * Supplies the live tile for messages. The control itself is the tile element. The view model
 * imported through a private setter serves as its DataContext and as the ILivePluginViewModel it
 * reports. Plugin reads through that view model, so it throws if read before the import has set
 * it.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using MessagePL.ViewModel;
using MiteVelToolkit.Plugins;

namespace MessagePL.View
{
    [LivePluginExport("Message", 10)]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class MessageTile : UserControl, ILivePlugin
    {
        private MessageViewModel _viewModel;

        public MessageTile()
        {
            InitializeComponent();
        }

        /// <summary>
        /// ViewModel property.
        /// </summary>
        [Import]
        private MessageViewModel ViewModelInternal
        {
            set
            {
                _viewModel = value;
                DataContext = value;
            }
        }

        public ILivePluginViewModel ViewModel
        {
            get { return _viewModel; }
        }

        public UIElement LiveTile 
        {
            get { return this; }
        }

        public void Refresh()
        {
        }

        public Lazy<IPlugin, IPluginMetadata> Plugin
        {
            get { return _viewModel.Plugin; }
        }
    }
}
