// Stand-in for the CommunityToolkit.Maui and CommunityToolkit.Maui.Core packages (not served
// here): the app's files import these namespaces but call nothing in them, so each only needs to
// exist. These internal marker types are not part of the toolkit.
namespace CommunityToolkit.Maui.Alerts { internal static class NamespaceMarker { } }
namespace CommunityToolkit.Maui.Controls { internal static class NamespaceMarker { } }
namespace CommunityToolkit.Maui.Extensions { internal static class NamespaceMarker { } }
namespace CommunityToolkit.Maui.Views { internal static class NamespaceMarker { } }
namespace CommunityToolkit.Maui.Core { internal static class NamespaceMarker { } }
namespace CommunityToolkit.Maui.Core.Extensions { internal static class NamespaceMarker { } }
