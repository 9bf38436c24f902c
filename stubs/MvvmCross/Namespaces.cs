// Replacement of MvvmCross 5 namespaces the app imports but takes nothing from (MvvmCross.Platform.Platform,
// the Messenger plugin). A referenced assembly has a namespace only when a type lives in it.
namespace MvvmCross.Platform.Platform
{
    internal static class NamespaceMarker { }
}

namespace MvvmCross.Plugins.Messenger
{
    internal static class NamespaceMarker { }
}
