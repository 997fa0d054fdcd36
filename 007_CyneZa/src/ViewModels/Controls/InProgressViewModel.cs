/*
 * Shows a status title and a status message. The constructor hooks the message to the static
 * OperationStatusMessageHelper.StatusChanged event, so each raised string replaces it.
 */
using CyneZa.Localization;
using CyneZa.Utils;
using System;

namespace CyneZa.ViewModels.Controls;

public class InProgressViewModel : ViewModelBase
{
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

    public InProgressViewModel()
    {
        // The static event holds a reference to this instance from here on, since this class never
        // unsubscribes.
        OperationStatusMessageHelper.StatusChanged += OperationStatusMessageHelper_StatusChanged;
    }

    private void OperationStatusMessageHelper_StatusChanged(object sender, string e)
    {
        StatusMessage = e;
    }
}
