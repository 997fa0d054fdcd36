/*
 * Shows a status title and a status message, where the message is replaced by each string that
 * OperationStatusMessageHelper.StatusChanged raises after construction.
 */
using CyneZa.Localization;
using CyneZa.Utils;

namespace CyneZa.ViewModels.Controls;

public class SuccessViewModel : ViewModelBase
{
    /// <summary>
    /// The initial title is the localized in-progress label plus a line break.
    /// </summary>
    string _statusTitle = LocalizedResources.Instance["Label.ProgressIndicatorPage.InProgress"] + Environment.NewLine;

    public string StatusTitle
    {
        get => _statusTitle;
        set => SetProperty(ref _statusTitle, value);
    }

    string _statusMessage = string.Empty;

    public string StatusMessage
    {
        get => _statusMessage;
        set => SetProperty(ref _statusMessage, value);
    }

    public SuccessViewModel()
    {
        OperationStatusMessageHelper.StatusChanged += OperationStatusMessageHelper_StatusChanged;
    }

    private void OperationStatusMessageHelper_StatusChanged(object sender, string e)
    {
        StatusMessage = e;
    }
}
