using CyneZa.ViewModels;

namespace CyneZa.Pages;

public partial class NotificationsPage : ContentPage
{
    public NotificationsPage(NotificationsViewModel viewModel)
    {
        BindingContext = viewModel;
        InitializeComponent();
    }
}
