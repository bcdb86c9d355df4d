// Stand-in for Prism.Core and Prism.Forms: namespaces the app imports without using anything in them. A using of
// a namespace that does not exist does not compile, and a namespace exists only with a type in it.
namespace Prism.Commands
{
    internal static class NamespaceMarker
    {
    }
}

namespace Prism.Events
{
    internal static class NamespaceMarker
    {
    }
}

namespace Prism.Services
{
    internal static class NamespaceMarker
    {
    }
}
