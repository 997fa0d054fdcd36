using CyneZa.ViewModels;
using OtpNet;

namespace CyneZa.Pages;

public partial class AddOtpManuallyPage : ContentPage
{
    readonly AddOtpManuallyViewModel _viewModel;

    public AddOtpManuallyPage(AddOtpManuallyViewModel viewModel)
    {
        _viewModel = viewModel;
        BindingContext = viewModel;
        InitializeComponent();
    }

    // The checked radio buttons set the code length and the hash; 6 digits and SHA1 are checked
    // to begin with.
    private void Digits_CheckedChanged(object sender, CheckedChangedEventArgs e)
    {
        if (e.Value && sender is RadioButton radioButton)
            _viewModel.Digits = int.Parse((string)radioButton.Value);
    }

    private void Algorithm_CheckedChanged(object sender, CheckedChangedEventArgs e)
    {
        if (e.Value && sender is RadioButton radioButton)
            _viewModel.Algorithm = Enum.Parse<OtpHashMode>((string)radioButton.Value);
    }
}
