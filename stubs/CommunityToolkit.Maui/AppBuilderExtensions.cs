// Stand-in for the CommunityToolkit.Maui package (not served here): the builder hook. The
// converters need no registration, so nothing is added to the app.
using Microsoft.Maui.Hosting;

namespace CommunityToolkit.Maui
{
    public static class AppBuilderExtensions
    {
        public static MauiAppBuilder UseMauiCommunityToolkit(this MauiAppBuilder builder) => builder;
    }
}
