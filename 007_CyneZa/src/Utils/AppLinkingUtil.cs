/*
 * Wraps one process-wide IncomingLinkStore behind static calls: SetLinking, IsAppLinkRequested and
 * TryTake all forward to it, and each link it reports as stored is raised again as LinkRequested.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using CyneZa.Links;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Maui;

namespace CyneZa.Utils;

internal static class AppLinkingUtil
{
    private static readonly IncomingLinkStore _store = CreateStore();
    public static event EventHandler<string>? LinkRequested;

    public static void SetLinking(string data)
        => _store.Store(data);

    public static bool IsAppLinkRequested()
        => _store.HasPendingLink();

    public static bool TryTake([NotNullWhen(true)] out string? url)
        => _store.TryTake(out url);

    private static IncomingLinkStore CreateStore()
    {
        var store = new IncomingLinkStore(TimeProvider.System, Log);
        // Handlers get a null sender and only the URL.
        store.LinkStored += (_, url) => LinkRequested?.Invoke(null, url);
        return store;
    }

    private static void Log(string message)
    {
        // The logger is resolved on each call, and while no application services exist the message
        // is dropped.
        var logger = IPlatformApplication.Current?.Services?
            .GetService<ILoggerFactory>()?
            .CreateLogger(nameof(AppLinkingUtil));
        logger?.LogInformation("{Message}", message);
    }
}
