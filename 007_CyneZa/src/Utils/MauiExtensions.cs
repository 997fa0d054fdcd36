/*
 * Finds the nearest IMauiContext by checking the element's own handler first, then each ancestor's
 * handler from the nearest upward, and finally, if allowed, the current Application's context.
 */
using System.Collections.Generic;
using Microsoft.Maui;
using Microsoft.Maui.Controls;

namespace CyneZa.Utils;

/// <summary>
/// Extension methods for MAUI elements
/// </summary>
public static class MauiExtensions
{
    /// <summary>
    /// Returns the closest IMauiContext for an element, optionally falling back to
    /// the application's context.
    /// </summary>
    public static IMauiContext? FindMauiContext(
        this Element element,
        bool fallbackToAppMauiContext = true)
    {
        if (((IElement?)element)?.Handler?.MauiContext is { } elementContext)
        {
            return elementContext;
        }

        // The walk stops below the Application, so the application's context is reached only
        // through the fallback below.
        foreach (var parent in element.GetParentsPath())
        {
            if (((IElement?)parent)?.Handler?.MauiContext is { } parentContext)
            {
                return parentContext;
            }
        }

        if (!fallbackToAppMauiContext)
        {
            return null;
        }

        // Passing false makes this inner call end after its own search, so the lookup cannot
        // recurse again.
        return Application.Current?.FindMauiContext(fallbackToAppMauiContext: false);
    }

    internal static IEnumerable<Element> GetParentsPath(
        this Element self)
    {
        var current = self;
        // A null or IApplication parent ends the sequence before it is yielded, so the element
        // itself and the application are never included.
        while (!IsApplicationOrNull(current.RealParent))
        {
            current = current.RealParent!;
            yield return current;
        }
    }

    internal static bool IsApplicationOrNull(object? element)
    {
        return element == null || element is IApplication;
    }
}
