// Stand-in for XNA Game Studio 3.1, written for this project: the project's files import these
// namespaces but call nothing in them, so each holds one internal type to make its name exist.
namespace Microsoft.Xna.Framework.Audio
{
    internal static class NamespaceAnchor
    {
    }
}

namespace Microsoft.Xna.Framework.GamerServices
{
    internal static class NamespaceAnchor
    {
    }
}

namespace Microsoft.Xna.Framework.Net
{
    internal static class NamespaceAnchor
    {
    }
}

namespace Microsoft.Xna.Framework.Storage
{
    internal static class NamespaceAnchor
    {
    }
}

namespace Microsoft.Xna.Framework.Media
{
    internal static class NamespaceAnchor
    {
    }
}

namespace Microsoft.Xna.Framework.Graphics.PackedVector
{
    internal static class NamespaceAnchor
    {
    }
}
