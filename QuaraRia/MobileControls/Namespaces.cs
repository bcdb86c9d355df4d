// Namespaces of the library that the app's files import without using anything from them; a namespace exists for
// a compiler only through a type, so each holds one marker.

namespace MobileControls.Interfaces
{
    /// <summary>
    /// Internal and empty: it exists only so that the namespace does, and nothing outside the
    /// library can use it.
    /// </summary>
    internal static class NamespaceMarker
    {
    }
}

namespace MobileControls.Model.APIResponse
{
    internal static class NamespaceMarker
    {
    }
}

namespace MobileControls.Sizers
{
    internal static class NamespaceMarker
    {
    }
}

namespace MobileControls.Controls.Popup
{
    internal static class NamespaceMarker
    {
    }
}

namespace MobileControls.Common.Constants
{
    internal static class NamespaceMarker
    {
    }
}

namespace MobileControls.Assets.FontAwesome
{
    internal static class NamespaceMarker
    {
    }
}
