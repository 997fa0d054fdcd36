using CyneZa.Pages;
using CyneZa.Pages.ScannerPages;
using CyneZa.Utils;

namespace CyneZa;

/// <summary>
/// The registered user's root: the tabs workstations, accounts, scanner and settings under the
/// route "main". The tab pages come from DI and are set as the tabs' content, so the navigation
/// service reaches them through each tab's first ShellContent.
/// </summary>
public partial class AppShell : Shell
{
    public AppShell(WorkstationsPage workstationsPage, AccountsPage accountsPage,
        MainScannerPage mainScannerPage, SettingsPage settingsPage)
    {
        InitializeComponent();

        workstationsContent.Content = workstationsPage;
        accountsContent.Content = accountsPage;
        scannerContent.Content = mainScannerPage;
        settingsContent.Content = settingsPage;

        // The tab the user chose to open the app on.
        tabBar.CurrentItem = HomeTabPreference.Get() switch
        {
            TabPages.Accounts => accountsTab,
            TabPages.Scanner => scannerTab,
            TabPages.Settings => settingsTab,
            _ => workstationsTab,
        };
    }
}
