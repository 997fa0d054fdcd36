namespace CyneZa.Interfaces.Services;

public interface INavigationService
{
    /// <summary>
    /// Navigate to page
    /// </summary>
    Task NavigateToPage<T>(object parameter = null, bool animated = true, bool isModal = false) where T : Page;

    /// <summary>
    /// Replaces the current root page
    /// </summary>
    Task SetRootPage<T>(object parameter = null) where T : Page;

    /// <summary>
    /// Navigate back to previous page
    /// </summary>
    Task NavigateBack();

    /// <summary>
    /// Closes the page a specific amount of times.
    /// </summary>
    /// <typeparam name="T">Page type to close.</typeparam>
    /// <param name="onlyLast">If true, closes the current page and its predecessor if it matches type T.
    ///                        If false, closes all pages from the stack that match type T.</param>
    Task Close<T>(bool onlyLast = true) where T : Page;

    /// <summary>
    /// Navigate to root page
    /// </summary>
    Task NavigateToRootPage();

    /// <summary>
    /// Navigates to the specified root-level tab page.
    /// </summary>
    Task NavigateToTab(TabPages tab);

    /// <summary>
    /// Runs owner-less per-page cleanup in deferral windows where a sync teardown is unsafe.
    /// </summary>
    void ReleaseAbandonedUi();
}
