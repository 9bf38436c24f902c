// Replacement of Plugin.Connectivity's namespace, which the app imports but takes nothing from. A referenced assembly
// has a namespace only when a type lives in it.
namespace Plugin.Connectivity
{
    internal static class NamespaceMarker { }
}
