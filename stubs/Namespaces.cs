// Stand-in for the CAD host's API: namespaces the plug-in imports without taking anything from
// them, and the outside UI library's tool strip.
namespace Multicad.DatabaseServices.StandardObjects { internal static class Namespace { } }
namespace Multicad.Symbols.StandardObjects { internal static class Namespace { } }
namespace Multicad.Geometry.Extensions { internal static class Namespace { } }
namespace Multicad.Reinforcements.DrawingCore { internal static class Namespace { } }
namespace Multicad.Reinforcements.HostExtention { internal static class Namespace { } }
namespace Multicad.Reinforcements.UI { internal static class Namespace { } }

namespace Mapinet.GUI.Controls
{
    /// <summary>The outside UI library's tool strip: a plain tool strip.</summary>
    public class McToolStrip : System.Windows.Forms.ToolStrip { }
}
