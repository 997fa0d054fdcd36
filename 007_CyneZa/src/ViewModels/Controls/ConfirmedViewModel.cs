/*
 * Bindable title and info text, each set through the base class's SetProperty.
 */
namespace CyneZa.ViewModels.Controls;

public class ConfirmedViewModel : ViewModelBase
{
    string _title;
    string _info;

    public string Title
    {
        get => _title;
        set => SetProperty(ref _title, value);
    }
    public string Info
    {
        get => _info;
        set => SetProperty(ref _info, value);
    }
}
