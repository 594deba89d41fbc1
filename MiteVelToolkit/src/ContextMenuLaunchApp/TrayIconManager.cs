using System;
using System.Collections.Generic;
using System.Linq;

namespace MiteVelToolkit.ContextMenuLaunchApp
{
    /// <summary>
    /// The items of the tray icon's context menu. The tray and the plug-ins add theirs; the tray
    /// rebuilds its menu from the whole, ordered list on every change.
    /// </summary>
    public static class TrayIconManager
    {
        private static readonly List<TrayMenuItem> Items = new List<TrayMenuItem>();

        public static event EventHandler<TrayMenuItemCollection> MenuChanged;

        /// <summary>Adds an item; plugin names the plug-in that adds it, null for the program itself.</summary>
        public static void AddMenuItem(string plugin, TrayMenuItem item)
        {
            TrayMenuItemCollection menu;
            lock (Items)
            {
                Items.Add(item);
                menu = new TrayMenuItemCollection(Items.OrderBy(i => i.Order).ToList());
            }
            EventHandler<TrayMenuItemCollection> handler = MenuChanged;
            if (handler != null)
            {
                handler(null, menu);
            }
        }
    }

    /// <summary>The menu's items, in their order.</summary>
    public class TrayMenuItemCollection : EventArgs
    {
        public TrayMenuItemCollection(IList<TrayMenuItem> menuItems)
        {
            MenuItems = menuItems;
        }

        public IList<TrayMenuItem> MenuItems { get; private set; }
    }

    /// <summary>One item of the tray menu: its place (lower first), text and action.</summary>
    public class TrayMenuItem
    {
        /// <summary>The text of a separator line.</summary>
        public const string Separator = "-";

        public TrayMenuItem(int order, string text, Action clickAction)
        {
            Order = order;
            Text = text;
            ClickAction = clickAction;
            Enabled = true;
        }

        public int Order { get; private set; }

        public string Text { get; set; }

        public Action ClickAction { get; set; }

        public bool Enabled { get; set; }
    }
}
