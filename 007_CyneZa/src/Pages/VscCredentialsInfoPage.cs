/*
 * Binds an injected view model to the page and gives its buttons press feedback: darkened while
 * held, transparent on release, with a click acting as a back-button press.
 */
namespace CyneZa.Pages;

public partial class VscCredentialsInfoPage : ContentPage
{
    public VscCredentialsInfoPage(ViewModels.VscCredentialsInfoViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = viewModel;
        Appearing += VscCredentialsInfoPage_Appearing;
    }

    void VscCredentialsInfoPage_Appearing(object sender, EventArgs e)
    {

    }

    private void Button_Pressed(object sender, EventArgs e)
    {
        if (sender is Button button)
        {
            // Translucent black (alpha 0x33) shows the held state until Button_Released clears it.
            button.Background = new SolidColorBrush(Color.FromArgb("#33000000"));
        }
    }

    private void Button_Released(object sender, EventArgs e)
    {
        if (sender is Button button)
        {
            button.Background = new SolidColorBrush(Colors.Transparent);
        }
    }

    private void Button_Clicked(object sender, EventArgs e)
    {
        // Routes back through the first window's root page rather than this page.
        Application.Current.Windows[0].Page.SendBackButtonPressed();
    }

}
