/*
 * Holds the title and information text shown on a confirmation view. Both setters go through
 * SetProperty, so bound views see each change.
 */
using CommunityToolkit.Mvvm.ComponentModel;


namespace CyneZa.ViewModels.Controls;

public class ConfirmedViewModel : ViewModelBase
{
    string _title;
    string _info;

    /// <summary>
    /// Page title
    /// </summary>
    public string Title
    {
        get => _title;
        set => SetProperty(ref _title, value);
    }

    /// <summary>
    /// Page information
    /// </summary>
    public string Info
    {
        get => _info;
        set => SetProperty(ref _info, value);
    }
}
