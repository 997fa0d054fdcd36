/*
 * Runs the app's page navigation on top of MAUI's navigation stack and Shell, and relays each
 * change to the page view models. The guarded public methods take a one-slot semaphore, replace
 * the pending cancellation source, wait while the app is asleep and check for a window before they
 * resolve pages from the DI container or push, pop, remove or replace them on the main thread.
 * Around each change, the Call* walkers call the lifecycle hooks on a page's ViewModelBase. They
 * also descend into TabbedPage children and the AppShell tab pages, which the navigation stack
 * does not hold. Subscriptions to page NavigatedTo and NavigatedFrom are added here and dropped
 * when a page is left for good. ReleaseAbandonedUi closes the window's root page and unbinds its
 * whole visual tree.
 */
using CyneZa.Interfaces;
using CyneZa.Interfaces.Services;
using CyneZa.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System.Runtime.CompilerServices;

namespace CyneZa.Services
{
    /// <summary>
    /// Pages and the logger both come from the provider passed in. The semaphore is per instance,
    /// so navigations are serialized only across calls made on the same instance.
    /// </summary>
    public class NavigationService : Interfaces.Services.INavigationService
    {
        readonly IServiceProvider _services;
        readonly ILogger<INavigationService> _log;
        /// <summary>
        /// Null when there is no current window or page. The guarded methods call HasWindow before
        /// they touch it.
        /// </summary>
        protected Microsoft.Maui.Controls.INavigation Navigation => Utils.AppWindow.Current?.Page?.Navigation;

        // No window present or its page is gone (between windows, during shutdown).
        bool HasWindow([CallerMemberName] string caller = null)
        {
            // CallerMemberName passes the calling method's name to TryGet without callers having
            // to supply it.
            return Utils.AppWindow.TryGet(out _, caller);
        }

        /// <summary>
        /// A new source is made at the start of each guarded navigation, and the previous one is
        /// cancelled first. Its token is checked only inside WaitActiveApplication.
        /// </summary>
        CancellationTokenSource _pendingNavigationCts;
        /// <summary>
        /// Non-null only while a navigation waits for the app to wake. The sleep-change handler
        /// completes it and WaitActiveApplication clears it afterwards.
        /// </summary>
        TaskCompletionSource<bool> _appStateTcs;
        /// <summary>
        /// Lets one navigation run at a time. Every guarded method releases it in a finally block,
        /// so an exception such as an unresolvable page type still frees it.
        /// </summary>
        readonly SemaphoreSlim _navigationSemaphore = new SemaphoreSlim(1, 1);
        
        public NavigationService(IServiceProvider services)
        {
            _services = services;
            // GetService returns null when no logger is registered. The provider must supply one,
            // because every method logs through _log without a null check.
            _log = services.GetService<ILogger<INavigationService>>();
            Utils.AppStateContainer.IsOnSleepChanged += AppStateContainer_IsOnSleepChanged;
        }

        /// <summary>
        /// A false state means the app left sleep. The waiting navigation resumes 100 ms after
        /// that, not at once. TrySetResult with ?. is harmless when nothing waits or the source was
        /// already completed.
        /// </summary>
        async void AppStateContainer_IsOnSleepChanged(object sender, bool state)
        {
            if (!state)
            {
                await Task.Delay(100);
                _appStateTcs?.TrySetResult(true);
            }
        }

        #region INavigationService

        /// <summary>
        /// Pops the top pushed page when there is one below it. Otherwise it replaces the root page
        /// according to whether the user is registered.
        /// </summary>
        public async Task NavigateBack()
        {
            await _navigationSemaphore.WaitAsync();
            
            try
            {
                _log.LogInformation("Navigating back");
                CancelPreviousNavigation();
                // The token is read after CancelPreviousNavigation, so it belongs to the fresh
                // source.
                await WaitActiveApplication(_pendingNavigationCts.Token);
                if (!HasWindow()) return;

                // Example: the stack is [null, A, B]. B is closed and popped, then A becomes the
                // destination and gets OnReturnedTo. With [null, A], the destination is the null
                // entry, which becomes the shell.
                if (Navigation.NavigationStack.Count > 1)
                {
                    var currentPage = Navigation.NavigationStack[Navigation.NavigationStack.Count - 1];

                    // shares the tab-aware shutdown with Close
                    await CallOnClosing(currentPage);

                    await MainThread.InvokeOnMainThreadAsync(async () =>
                    {
                        var removedPage = await Navigation.PopAsync(false);
                    });

                    // This is read after the pop, so it is the new top of the stack.
                    var destinationpage = Navigation.NavigationStack[Navigation.NavigationStack.Count - 1];

                    // The app's root is the AppShell, which the navigation stack holds as a null
                    // entry; in that case the shell is notified instead.
                    if (destinationpage == null && Utils.AppWindow.Current.Page is AppShell shell)
                        destinationpage = shell;

                    if (destinationpage != null)
                        await CallReturnedTo(destinationpage);
                }
                else
                {
                    // Here the stack holds one entry or none. The private SetRootPageAsync is used
                    // because the public SetRootPage would wait on the semaphore this call already
                    // holds, and SemaphoreSlim does not re-enter.
                    _log.LogInformation("No pages to navigate back to!");

                    // No prior page to return to. Resolve the root page from the DI container.
                    if (App.IsUserRegistered())
                        await SetRootPageAsync<AppShell>();
                    else
                        await SetRootPageAsync<Pages.OnboardingPage>();
                }
            }
            catch (OperationCanceledException)
            {
                // Only cancellation is swallowed. Any other exception propagates to the caller
                // after the semaphore is released.
                _log.LogInformation("Navigation was cancelled");
            }
            finally
            {
                _navigationSemaphore.Release();
            }
        }

        // Pops every page above the first of the navigation stack, as NavigateBack pops one.
        public async Task NavigateToRootPage()
        {
            await _navigationSemaphore.WaitAsync();

            try
            {
                _log.LogInformation("Navigating to root page");
                CancelPreviousNavigation();
                await WaitActiveApplication(_pendingNavigationCts.Token);
                if (!HasWindow()) return;

                // Pages are closed from the top down to index 1. With a count of 4, indexes 3, 2
                // and 1 are closed and index 0 stays.
                for (int i = Navigation.NavigationStack.Count - 1; i > 0; i--)
                    await CallOnClosing(Navigation.NavigationStack[i]);

                // The pop is unanimated, and it runs only after every view model above the root
                // has finished OnClosing.
                await MainThread.InvokeOnMainThreadAsync(() => Navigation.PopToRootAsync(false));

                // The AppShell root stands in the stack as a null entry, as in NavigateBack.
                var rootPage = Navigation.NavigationStack.FirstOrDefault() ?? Utils.AppWindow.Current.Page as AppShell;
                // This stays null for an empty stack whose window page is not an AppShell, and
                // then no view model is notified.
                if (rootPage != null)
                    await CallReturnedTo(rootPage);
            }
            catch (OperationCanceledException)
            {
                _log.LogInformation("Navigation was cancelled");
            }
            finally
            {
                _navigationSemaphore.Release();
            }
        }

        /// <summary>
        /// Resolves T from the container, hands the parameter to its view model, then pushes it
        /// either modally or onto the stack.
        /// </summary>
        public async Task NavigateToPage<T>(object parameter = null, bool animated = true, bool isModal = false) where T : Page
        {
            await _navigationSemaphore.WaitAsync();

            try
            {
                _log.LogInformation($"Navigating to page {typeof(T).FullName}, isModal: {isModal}, animated: {animated}");
                CancelPreviousNavigation();
                await WaitActiveApplication(_pendingNavigationCts.Token);
                if (!HasWindow()) return;

                // resolution runs on the main thread
                var toPage = await MainThread.InvokeOnMainThreadAsync(ResolvePage<T>);
                if (toPage != null)
                {
                    // Subscribe before the push so NavigatedTo is caught whenever the push completes.
                    toPage.NavigatedTo += Page_NavigatedTo;

                    // The view model receives the parameter before the page is pushed.
                    await CallNavigatingTo(toPage, parameter);

                    await MainThread.InvokeOnMainThreadAsync(async () =>
                    {
                        if (isModal)
                        {
                            await Navigation.PushModalAsync(toPage, animated);
                        }
                        else
                        {
                            // A non-modal push animates only on Android. On other platforms the
                            // animated argument is ignored and the push is unanimated.
                            await Navigation.PushAsync(toPage, DeviceInfo.Platform == DevicePlatform.Android ? animated : false);
                        }
                    });

                    // Subscribed after the push completes, so only departures that come after the
                    // page is shown reach Page_NavigatedFrom.
                    toPage.NavigatedFrom += Page_NavigatedFrom;
                }
                else
                {
                    // This escapes the catch below, which handles cancellation only.
                    throw new InvalidOperationException($"Unable to resolve type {typeof(T).FullName}");
                }
            }
            catch (OperationCanceledException)
            {
                _log.LogInformation("Navigation was cancelled");
            }
            finally
            {
                _navigationSemaphore.Release();
            }
        }

        async void Page_NavigatedFrom(object sender, NavigatedFromEventArgs e)
        {
            // The sender counts as left forward when it sits just below the top. Example: after B
            // is pushed onto [S, A, B], A is at Count-2, so the departure is forward. After B is
            // popped from [S, A, B], the stack is [S, A], and B is not at Count-2, so B is left
            // for good.
            var isForward = Navigation.NavigationStack.Count > 1 && Navigation.NavigationStack[Navigation.NavigationStack.Count - 2] == sender;

            if (sender is Page fromPage)
            {
                // A page that is left for good drops its lifecycle subscriptions.
                if (!isForward)
                {
                    // Handlers are kept across a forward departure, so the page still gets
                    // NavigatedTo when the user comes back to it.
                    fromPage.NavigatedTo -= Page_NavigatedTo;
                    fromPage.NavigatedFrom -= Page_NavigatedFrom;
                }

                await CallNavigatedFrom(fromPage, isForward);
            }
        }

        /// <summary>
        /// Notifies the page's view model first, then every TabbedPage child, then the first
        /// content page of each Tab in the shell's first TabBar.
        /// </summary>
        async Task CallNavigatedFrom(Page page, bool isForward)
        {
            var viewModelBase = GetPageViewModelBase(page);

            if (viewModelBase != null)
            {
                await viewModelBase.OnNavigatedFrom(isForward);
            }

            if (page is TabbedPage tabbedPage)
            {
                foreach (var child in tabbedPage.Children)
                {
                    await CallNavigatedFrom(child, isForward);
                }
            }

            // The pages inside the AppShell's tabs are not in Navigation.NavigationStack.
            if (page is AppShell shell)
            {
                foreach (var item in shell.Items)
                {
                    if (item is TabBar tabBar)
                    {
                        foreach (var section in tabBar.Items)
                        {
                            // The `is Page` test skips a tab whose first content is not a Page
                            // instance.
                            if (section is Tab tab && tab.Items[0].Content is Page currentItemPage)
                            {
                                await CallNavigatedFrom(currentItemPage, isForward);
                            }
                        }

                        // Only the first TabBar in the shell's items is walked.
                        break;
                    }
                }
            }
        }

        async void Page_NavigatedTo(object sender, NavigatedToEventArgs e)
        {
            // The `as` cast yields null for a non-Page sender, and GetPageViewModelBase turns that
            // into no call.
            await CallNavigatedTo(sender as Page);
        }

        /// <summary>
        /// Unlike the departure and closing walks, this reaches only the visible tab page of the
        /// shell and not every tab.
        /// </summary>
        async Task CallNavigatedTo(Page page)
        {
            var viewModelBase = GetPageViewModelBase(page);

            if (viewModelBase != null)
            {
                await viewModelBase.OnNavigatedTo();
            }

            if (page is TabbedPage tabbedPage)
            {
                foreach (var child in tabbedPage.Children)
                {
                    await CallNavigatedTo(child);
                }
            }

            if (page is AppShell shell)
            {
                var items = shell.Items;
                foreach (var item in items)
                {
                    if (item is TabBar tabBar)
                    {
                        var currentItemPage = tabBar.CurrentItem?.CurrentItem?.Content as Page;
                        // A tab page is notified only when it is the shell's CurrentPage. After
                        // the first match no other TabBar is checked, and when nothing matches no
                        // tab page is notified.
                        if (currentItemPage is not null && currentItemPage == shell.CurrentPage)
                        {
                            await CallNavigatedTo(shell.CurrentPage);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Has no TabbedPage branch. For a shell, only the selected page of the first TabBar is
        /// notified.
        /// </summary>
        async Task CallReturnedTo(Page page)
        {
            var viewModelBase = GetPageViewModelBase(page);

            if (viewModelBase != null)
            {
                await viewModelBase.OnReturnedTo();
            }

            if (page is AppShell shell)
            {
                foreach (var item in shell.Items)
                {
                    if (item is TabBar tabBar)
                    {
                        var currentItemPage = tabBar.CurrentItem?.CurrentItem?.Content as Page;
                        // currentItemPage may be null here. The recursive call then finds no view
                        // model and is not an AppShell, so it does nothing.
                        await CallReturnedTo(currentItemPage);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// The same parameter object is passed to the root view model and to every tab page's view
        /// model.
        /// </summary>
        async Task CallNavigatingTo(Page page, object parameter)
        {
            var viewModelBase = GetPageViewModelBase(page);

            if (viewModelBase != null)
            {
                await viewModelBase.OnNavigatingTo(parameter);
            }

            if (page is AppShell shell)
            {
                foreach (var item in shell.Items)
                {
                    if (item is TabBar tabBar)
                    {
                        foreach (var section in tabBar.Items)
                        {
                            if (section is Tab tab && tab.Items[0].Content is Page currentItemPage)
                            {
                                await CallNavigatingTo(currentItemPage, parameter);
                            }
                        }

                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns null for a null page or for a BindingContext that is not a ViewModelBase. Every
        /// Call* walker relies on this to skip such pages.
        /// </summary>
        ViewModelBase GetPageViewModelBase(Page p)
        {
            return p?.BindingContext as ViewModelBase;
        }

        // Called from MainThread.InvokeOnMainThreadAsync.
        T ResolvePage<T>() where T : Page => _services.GetService<T>();

        /// <summary>
        /// Guarded wrapper around SetRootPageAsync for callers outside this class.
        /// </summary>
        public async Task SetRootPage<T>(object parameter = null) where T : Page
        {
            await _navigationSemaphore.WaitAsync();

            try
            {
                _log.LogInformation("Setting root page " + typeof(T).FullName);

                CancelPreviousNavigation();
                await WaitActiveApplication(_pendingNavigationCts.Token);
                if (!HasWindow()) return;

                await SetRootPageAsync<T>(parameter);
            }
            catch (OperationCanceledException)
            {
                _log.LogInformation("Navigation was cancelled");
            }
            finally
            {
                _navigationSemaphore.Release();
            }
        }

        async Task SetRootPageAsync<T>(object parameter = null) where T : Page
        {
            // GetService returns null for an unregistered type, which ends in the
            // InvalidOperationException below.
            var toPage = await MainThread.InvokeOnMainThreadAsync(ResolvePage<T>);
            if (toPage != null)
            {
                var shell = toPage as AppShell;
                if (shell != null)
                {
                    // The shell reports tab and route changes through Navigated, not through the
                    // page NavigatedTo event.
                    shell.Navigated += Shell_Navigated;
                }
                else
                {
                    toPage.NavigatedTo += Page_NavigatedTo;
                }

                // The new root's view model gets OnNavigatingTo before the old pages' view models
                // get OnClosing.
                await CallNavigatingTo(toPage, parameter);

                // Index 0 may be the null entry that stands for the current AppShell. A null entry
                // at any other index is skipped.
                for (int i = 0; i < Navigation.NavigationStack.Count; i++)
                {
                    var removedPage = Navigation.NavigationStack[i];

                    // For the app root page AppShell.
                    if (removedPage == null && i == 0)
                    {
                        removedPage = Utils.AppWindow.Current.Page as AppShell;
                    }

                    if (removedPage != null)
                        await CallOnClosing(removedPage);
                }

                // The modals go with the old root page as well.
                foreach (var modal in Navigation.ModalStack.ToList())
                    await CallOnClosing(modal);

                // AppShell is set as the window page directly; any other page is wrapped in a NavigationPage.
                if (shell is not null)
                {
                    // Setting the window page replaces the whole old stack and its modals at once.
                    // That is why they were closed beforehand.
                    await MainThread.InvokeOnMainThreadAsync(() => Utils.AppWindow.Current.Page = shell);
                }
                else
                {
                    // A new NavigationPage starts a fresh stack whose only entry is toPage.
                    await MainThread.InvokeOnMainThreadAsync(() => Utils.AppWindow.Current.Page = new NavigationPage(toPage));
                }

                // NavigatedFrom teardown for the resolved root regardless of AppShell handling.
                toPage.NavigatedFrom += Page_NavigatedFrom;
            }
            else
            {
                throw new InvalidOperationException($"Unable to resolve type {typeof(T).FullName}");
            }
        }

        /// <summary>
        /// Runs after every shell navigation, tab switches included. Each time, the shell's view
        /// model and the matching visible tab page get OnNavigatedTo.
        /// </summary>
        async void Shell_Navigated(object sender, ShellNavigatedEventArgs e)
        {
            // Notify the currently displayed tab page.
            await CallNavigatedTo(sender as Page);
        }

        // Closes the last page of type <T>, or every page of type <T> from the top when onlyLast is false.
        public async Task Close<T>(bool onlyLast = true) where T : Page
        {
            // Types are compared exactly with GetType(), so subclasses of T are not closed.
            // Example: with [S, A, B, A] and T = A, onlyLast true removes index 3 only, while
            // onlyLast false removes index 3 and then index 1, leaving [S, B].
            await _navigationSemaphore.WaitAsync();

            try
            {
                _log.LogInformation($"Closing page(s) of type {typeof(T).FullName}, onlyLast: {onlyLast}");

                CancelPreviousNavigation();
                await WaitActiveApplication(_pendingNavigationCts.Token);
                if (!HasWindow()) return;

                var pageType = typeof(T);

                if (onlyLast)
                {
                    // p?. copes with the null entry that stands for the AppShell root.
                    var page = Navigation.NavigationStack.LastOrDefault(p => p?.GetType() == pageType);
                    if (page != null)
                    {
                        // RemovePage does not notify the page, so it is closed here first.
                        await CallOnClosing(page);
                        await MainThread.InvokeOnMainThreadAsync(() => Navigation.RemovePage(page));
                    }

                    // At most one matching modal is popped, and only when it is on top.
                    await CloseTopModalsMatchingAsync(pageType, popAllMatchingFromTop: false);
                }
                else
                { //close all pages of specific type
                    Page itemToRemove = null;
                    do
                    {
                        // The stack is searched again after each removal, because RemovePage
                        // shifts the indexes. The loop ends when no entry matches.
                        itemToRemove = Navigation
                                        .NavigationStack
                                        .LastOrDefault(p => p?.GetType() == pageType);
                        if (itemToRemove != null)
                        {
                            await CallOnClosing(itemToRemove);
                            await MainThread.InvokeOnMainThreadAsync(() => Navigation.RemovePage(itemToRemove));
                        }
                        
                    } while (itemToRemove != null);

                    await CloseTopModalsMatchingAsync(pageType, popAllMatchingFromTop: true);
                }
            }
            catch (OperationCanceledException)
            {
                _log.LogInformation("Navigation was cancelled");
            }
            finally
            {
                _navigationSemaphore.Release();
            }
        }

        // A modal sits above the pushed stack and is invisible to RemovePage, so closing a page
        // type also pops modals of that type off the top.
        async Task CloseTopModalsMatchingAsync(Type pageType, bool popAllMatchingFromTop)
        {
            // Navigation is read once, so every pop acts on the same navigation object.
            var navigation = Navigation;
            if (navigation is null)
                return;

            // Only an unbroken run of matches at the top is popped. Example: with the modal stack
            // [X, A, A] and T = A, both A modals go and X stops the loop. An A under X would stay.
            while (navigation.ModalStack.Count > 0
                   && navigation.ModalStack[navigation.ModalStack.Count - 1].GetType() == pageType)
            {
                var topModal = navigation.ModalStack[navigation.ModalStack.Count - 1];
                await CallOnClosing(topModal);
                // These modal pops are animated, unlike the unanimated pops elsewhere in this
                // class.
                await MainThread.InvokeOnMainThreadAsync(() => navigation.PopModalAsync(true));

                if (!popAllMatchingFromTop)
                    break;
            }
        }

        /// <summary>
        /// Takes no semaphore, cancels nothing and does not wait for the app to wake. It simply
        /// passes the route to Shell.Current on the main thread.
        /// </summary>
        public Task NavigateToRoute(string route)
        {
            return MainThread.InvokeOnMainThreadAsync(async () =>
            {
                await Shell.Current.GoToAsync(route);
            });
        }

        public async Task NavigateToTab(TabPages tab)
        {
            await _navigationSemaphore.WaitAsync();

            try
            {
                _log.LogInformation($"Navigating to tab {tab}");

                CancelPreviousNavigation();
                await WaitActiveApplication(_pendingNavigationCts.Token);
                if (!HasWindow()) return;

                // The tab switch below needs the shell as the root.
                if (Utils.AppWindow.Current.Page is not AppShell)
                {
                    // The private variant is used because this call already holds the semaphore.
                    await SetRootPageAsync<AppShell>();
                }

                // Re-read the root at the moment of use.
                var currentPage = Utils.AppWindow.Current.Page;
                if (currentPage is AppShell shell)
                {
                    // The `//` prefix makes each route absolute. Any TabPages value not listed
                    // here falls back to the workstations tab.
                    var targetRoute = tab switch
                    {
                        TabPages.Workstations => "//main/workstations",
                        TabPages.Accounts => "//main/accounts",
                        TabPages.Scanner => "//main/scanner",
                        TabPages.Settings => "//main/settings",
                        _ => "//main/workstations",
                    };

                    // Absolute route to the tab.
                    await MainThread.InvokeOnMainThreadAsync(async () => await shell.GoToAsync(targetRoute));
                }
            }
            catch (OperationCanceledException)
            {
                _log.LogInformation("Navigation was cancelled");
            }
            finally
            {
                _navigationSemaphore.Release();
            }
        }

        /// <summary>
        /// When the app is awake it only checks the token. While the app sleeps it waits without a
        /// timeout, holding the caller's semaphore, until the wake handler completes the source.
        /// </summary>
        async Task WaitActiveApplication(CancellationToken token)
        {
            if (!Utils.AppStateContainer.IsOnSleep)
            {
                token.ThrowIfCancellationRequested();
                return;
            }
            _appStateTcs = new TaskCompletionSource<bool>();
            await _appStateTcs.Task;
            _appStateTcs = null;
            // A token cancelled during the wait ends the navigation with
            // OperationCanceledException, which the callers log.
            token.ThrowIfCancellationRequested();
        }

        /// <summary>
        /// On the first call there is no source to cancel, and ?. skips it.
        /// </summary>
        void CancelPreviousNavigation()
        {
            _pendingNavigationCts?.Cancel();
            _pendingNavigationCts = new CancellationTokenSource();
        }

        /// <summary>
        /// Takes no semaphore. It closes the window's root page, logs how that went, then unbinds
        /// the root's visual tree whatever the closing did.
        /// </summary>
        public void ReleaseAbandonedUi()
        {
            var root = Utils.AppWindow.Current?.Page;
            if (root is null)
            {
                _log.LogInformation("No window when releasing abandoned UI, nothing to tear down");
                return;
            }

            // The task is not awaited. It has already finished on return only if every OnClosing
            // completed synchronously.
            var teardown = CallOnClosing(root);
            // IsFaulted is checked first because a faulted task also reports IsCompleted.
            if (teardown.IsFaulted)
            {
                _log.LogWarning(teardown.Exception, "Teardown of {Page} failed while releasing abandoned UI", root.GetType().Name);
            }
            else if (teardown.IsCompleted)
            {
                _log.LogInformation("Released abandoned UI subscriptions for {Page}", root.GetType().Name);
            }
            else
            {
                _log.LogWarning("Teardown of {Page} did not complete synchronously; some subscriptions may outlive the app close", root.GetType().Name);
                // The type name is taken now, so the continuation logs it without reading root
                // later.
                var pageName = root.GetType().Name;
                // OnlyOnFaulted makes the continuation run, and log, only if the teardown later
                // fails.
                _ = teardown.ContinueWith(t => _log.LogWarning(t.Exception, "Teardown of {Page} failed while releasing abandoned UI", pageName), TaskContinuationOptions.OnlyOnFaulted);
            }

            DetachAbandonedTree(root);
        }

        // Unbinds every element of the abandoned tree from its view model and clears the item
        // sources of item views whether or not each of those steps succeeds.
        void DetachAbandonedTree(Microsoft.Maui.Controls.Element root)
        {
            // Tallies of successful unbinds, cleared item sources and failed steps, used only for
            // the summary log. Example: 10 elements with two ItemsViews, one of which throws on
            // ItemsSource, gives 10 unbound, 1 cleared and 1 failed.
            var unbound = 0;
            var cleared = 0;
            var failed = 0;
            Exception firstFailure = null;

            foreach (var element in DescendantsDepthFirst(root))
            {
                // Each step has its own try, so a throwing element neither stops the walk nor
                // skips the ItemsSource step on the same element.
                try
                {
                    element.BindingContext = null;
                    unbound++;
                }
                catch (Exception ex)
                {
                    failed++;
                    // ??= keeps only the first exception for the warning. Later ones are counted
                    // but not logged.
                    firstFailure ??= ex;
                }

                if (element is Microsoft.Maui.Controls.ItemsView itemsView)
                {
                    try
                    {
                        itemsView.ItemsSource = null;
                        cleared++;
                    }
                    catch (Exception ex)
                    {
                        failed++;
                        firstFailure ??= ex;
                    }
                }
            }

            _log.LogInformation(
                "Detached abandoned control tree: {Unbound} unbound, {Collections} collections cleared, {Failed} failed",
                unbound, cleared, failed);
            if (firstFailure is not null)
            {
                _log.LogWarning(firstFailure, "First failure while detaching the abandoned control tree");
            }
        }

        // The whole visual tree, descendants before parents.
        static IEnumerable<Microsoft.Maui.Controls.Element> DescendantsDepthFirst(Microsoft.Maui.Controls.Element element)
        {
            // A null children list marks the element as a leaf.
            IReadOnlyList<Microsoft.Maui.IVisualTreeElement> children = null;
            if (element is Microsoft.Maui.IVisualTreeElement treeElement)
            {
                try
                {
                    children = treeElement.GetVisualChildren();
                }
                catch
                {
                    // An element whose children cannot be read is treated as a leaf, but it is
                    // still yielded itself.
                    children = null;
                }
            }

            if (children != null)
            {
                foreach (var child in children)
                {
                    // Visual children that are not Controls.Element are skipped together with
                    // their subtrees.
                    if (child is Microsoft.Maui.Controls.Element childElement)
                    {
                        foreach (var descendant in DescendantsDepthFirst(childElement))
                        {
                            yield return descendant;
                        }
                    }
                }
            }

            // The root is yielded last, after every descendant, which gives post-order.
            yield return element;
        }

        // Hierarchical lifecycle walk: pages inside the AppShell's tabs are notified as well.
        public async Task CallOnClosing(Page page)
        {
            // Public, and used for pushed pages, modals and the window root alike. Unlike
            // CallNavigatedFrom, it does not descend into TabbedPage children.
            var viewModelBase = GetPageViewModelBase(page);

            if (viewModelBase != null)
            {
                await viewModelBase.OnClosing();
            }

            // The pages inside the AppShell's tabs are not in Navigation.NavigationStack.
            if (page is AppShell shell)
            {
                foreach (var item in shell.Items)
                {
                    if (item is TabBar tabBar)
                    {
                        foreach (var section in tabBar.Items)
                        {
                            if (section is Tab tab && tab.Items[0].Content is Page currentItemPage)
                            {
                                await CallOnClosing(currentItemPage);
                            }
                        }

                        // As in the other walks, only the first TabBar is visited.
                        break;
                    }
                }
            }
        }

        #endregion INavigationService
    }
}
