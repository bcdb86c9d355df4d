// Stand-in for Xamarin.CommunityToolkit: the namespaces the app imports without using anything in them
// (Xamarin.CommunityToolkit.ObjectModel, Xamarin.CommunityToolkit.Extensions). A namespace exists only through a
// type, so each holds an internal, empty one.

namespace Xamarin.CommunityToolkit.ObjectModel
{
    /// <summary>
    /// Empty here, unlike the toolkit's namespace, which holds public types.
    /// </summary>
    internal static class NamespaceAnchor
    {
    }
}

namespace Xamarin.CommunityToolkit.Extensions
{
    internal static class NamespaceAnchor
    {
    }
}
