// Stand-in for the Mopups package (not served here): the popup stack. Pushed pages really stay
// on PopupStack, attached to the app's window page and sent Appearing, until they are removed.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Hosting;
using Mopups.Interfaces;
using Mopups.Pages;

namespace Mopups.Interfaces
{
    public interface IPopupNavigation
    {
        IReadOnlyList<PopupPage> PopupStack { get; }
        Task PushAsync(PopupPage page, bool animate = true);
        Task RemovePageAsync(PopupPage page, bool animate = true);
        Task PopAllAsync(bool animate = true);
    }
}

namespace Mopups.Services
{
    public static class MopupService
    {
        public static IPopupNavigation Instance { get; } = new PopupNavigation();
    }

    public class PopupNavigation : IPopupNavigation
    {
        readonly List<PopupPage> _popupStack = new();

        public IReadOnlyList<PopupPage> PopupStack => _popupStack.ToList();

        public Task PushAsync(PopupPage page, bool animate = true)
        {
            if (_popupStack.Contains(page))
                throw new InvalidOperationException("The page has been pushed already. Pop or remove the page before to push it again");

            page.Parent = Application.Current?.Windows.FirstOrDefault()?.Page;
            _popupStack.Add(page);
            page.SendAppearing();
            return Task.CompletedTask;
        }

        public Task RemovePageAsync(PopupPage page, bool animate = true)
        {
            if (!_popupStack.Contains(page))
                throw new InvalidOperationException("The page has not been pushed yet or has been removed already");

            _popupStack.Remove(page);
            page.SendDisappearing();
            page.Parent = null;
            return Task.CompletedTask;
        }

        public async Task PopAllAsync(bool animate = true)
        {
            foreach (var page in _popupStack.AsEnumerable().Reverse().ToList())
                await RemovePageAsync(page, animate);
        }
    }
}

namespace Mopups.Hosting
{
    public static class AppHostBuilderExtensions
    {
        public static MauiAppBuilder ConfigureMopups(this MauiAppBuilder builder) => builder;
    }
}
