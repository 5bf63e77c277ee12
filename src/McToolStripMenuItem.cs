/*
 * Custom-draws a menu item's text: selected items get a highlight fill with white text, others use
 * the item's ForeColor.
 */
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;

[DesignerCategory("Code")]
public class McToolStripMenuItem : ToolStripMenuItem
{
    protected override void OnPaint(PaintEventArgs e)
    {
        // Any exception while painting is caught and ignored.
        try
        {
            Rectangle r = e.ClipRectangle;
            // The text area is inset, e.g. a clip at X=0 with width 100 becomes X=3 with width 96.
            r.X += 3;
            r.Width -= 4;
            SolidBrush brush = new SolidBrush(this.ForeColor);
            if (this.Selected)
            {
                e.Graphics.FillRectangle(SystemBrushes.Highlight, r);
                brush.Dispose();
                brush = new SolidBrush(Color.White);
            }
            e.Graphics.DrawString(Text, Font, brush, r);
            brush.Dispose();

        }
        catch
        {
        }
    }
}
