using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using PhoneHost;
using Security.Tests.Host;
using Xunit;

namespace Security.Tests.App
{
    [Collection(PhoneCollection.Name)]
    public class PageRegistrationTests
    {
        [Fact]
        public void EveryPageMauiProgramRegistersIsCreatedWithItsXamlLoaded()
        {
            var data = Directory.CreateTempSubdirectory().FullName;
            var failures = new List<string>();
            var created = 0;
            // A thread of its own becomes the app's main thread, as the phone host's is.
            var thread = new Thread(() =>
            {
                var loop = new MainLoop();
                var appAssembly = typeof(CyneZa.MauiProgram).Assembly;
                Essentials.Install(data, appAssembly);
                var services = CyneZa.MauiProgram.CreateMauiApp().Services;
                // The app itself first: its resources (styles, converters) are what the pages' XAML looks up.
                // and its window, whose size the scanner pages read.
                services.GetRequiredService<Microsoft.Maui.IApplication>().CreateWindow(null);
                var isService = services.GetRequiredService<IServiceProviderIsService>();
                foreach (var type in appAssembly.GetTypes().Where(t => typeof(Page).IsAssignableFrom(t) && !t.IsAbstract && isService.IsService(t)))
                {
                    try
                    {
                        services.GetRequiredService(type);
                        created++;
                    }
                    catch (Exception e) { failures.Add($"{type.Name}: {e}"); }
                    loop.Settle(TimeSpan.FromMilliseconds(50));
                }
            });
            thread.Start();
            thread.Join();

            Assert.True(failures.Count == 0, string.Join("\n", failures));
            Assert.True(created >= 35, $"only {created} pages are registered");
        }
    }
}
