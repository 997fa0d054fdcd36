/*
 * The root tabs that INavigationService.NavigateToTab accepts, numbered zero to three.
 */
namespace CyneZa;

public enum TabPages
{
    Workstations = 0,
    Accounts = 1,
    Scanner = 2,
    Settings = 3,
}
