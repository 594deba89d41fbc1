using System.Drawing;
using System.Windows.Forms;

namespace EmbeddedWebBrowserPL.Model
{
    /// <summary>
    /// Draws the browser's context menu in the system's high-contrast colors, which the menu's own
    /// renderer ignores on older systems: the item under the mouse in the highlight colors.
    /// </summary>
    public class RendererForHighContrast : ToolStripProfessionalRenderer
    {
        protected override void OnRenderMenuItemBackground(ToolStripItemRenderEventArgs e)
        {
            if (e.Item.Selected && e.Item.Enabled)
            {
                e.Graphics.FillRectangle(SystemBrushes.Highlight, new Rectangle(Point.Empty, e.Item.Size));
            }
            else
            {
                base.OnRenderMenuItemBackground(e);
            }
        }

        protected override void OnRenderItemText(ToolStripItemTextRenderEventArgs e)
        {
            if (e.Item.Selected && e.Item.Enabled)
            {
                e.TextColor = SystemColors.HighlightText;
            }
            base.OnRenderItemText(e);
        }
    }
}
