// Stand-in for the Plugin.Maui.ShellTabBarBadge package (not served here): the builder hook. The
// badges are drawn by platform tab bar handlers, and no tab bar is drawn here, so nothing is added.
using Microsoft.Maui.Hosting;

namespace Plugin.Maui.ShellTabBarBadge
{
    public static class AppBuilderExtensions
    {
        public static MauiAppBuilder UseTabBarBadge(this MauiAppBuilder builder) => builder;
    }
}
