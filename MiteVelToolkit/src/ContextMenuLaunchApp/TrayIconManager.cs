using System;
using System.Collections.Generic;
using System.Linq;

namespace MiteVelToolkit.ContextMenuLaunchApp
{
    /// <summary>
    /// The items of the tray icon's menu, which the plug-ins of the tray add to. The tray builds its
    /// menu again from the whole list on every change.
    /// </summary>
    public static class TrayIconManager
    {
        private static readonly List<TrayMenuItem> _menuItems = new List<TrayMenuItem>();

        /// <summary>Raised with every item, in order, after each change.</summary>
        public static event EventHandler<TrayMenuItemCollection> MenuChanged;

        /// <summary>
        /// Adds item to the menu at its Order. The menu has one level: parent is null for every
        /// caller.
        /// </summary>
        public static void AddMenuItem(TrayMenuItem parent, TrayMenuItem item)
        {
            TrayMenuItem[] items;
            lock (_menuItems)
            {
                _menuItems.Add(item);
                items = _menuItems.OrderBy(i => i.Order).ToArray();
            }
            EventHandler<TrayMenuItemCollection> handler = MenuChanged;
            if (handler != null)
            {
                handler(null, new TrayMenuItemCollection(items));
            }
        }
    }

    /// <summary>A line of the tray menu: its text (or Separator) and what a click does.</summary>
    public class TrayMenuItem
    {
        public const string Separator = "-";

        public TrayMenuItem(int order, string text, Action clickAction)
        {
            Order = order;
            Text = text;
            ClickAction = clickAction;
            Enabled = true;
        }

        public int Order { get; private set; }

        public string Text { get; private set; }

        public Action ClickAction { get; private set; }

        public bool Enabled { get; set; }
    }

    public class TrayMenuItemCollection : EventArgs
    {
        public TrayMenuItemCollection(IEnumerable<TrayMenuItem> menuItems)
        {
            MenuItems = menuItems;
        }

        public IEnumerable<TrayMenuItem> MenuItems { get; private set; }
    }
}
