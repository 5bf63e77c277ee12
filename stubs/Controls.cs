// Stand-in for the CAD host's API: the outside UI library's tool strip.
namespace Mapinet.GUI.Controls
{
    /// <summary>The outside UI library's tool strip: a plain tool strip.</summary>
    public class McToolStrip : System.Windows.Forms.ToolStrip { }
}
