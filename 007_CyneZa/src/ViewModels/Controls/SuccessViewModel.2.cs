using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;
using Valvavan.SDK.Communication.FileTransfer;
using Valvavan.SDK.Communication.Remote;
using Valvavan.SDK.Communication.BLE;
using CyneZa.Localization;
using CyneZa.Messages;
using CyneZa.Utils;
using CyneZa.Models;
using System;
using CyneZa.Interfaces.Modules;

namespace CyneZa.ViewModels.Controls;

/// <summary>
/// View Model for the header and status message for operations in progress
/// </summary>
public class SuccessViewModel : ViewModelBase
{
    /// <summary>
    /// Gets and sets the title of the currently executed operation
    /// </summary>
    public string StatusTitle
    {
        get => _statusTitle;
        set => SetProperty(ref _statusTitle, value);
    }
    string _statusTitle = $"{LocalizedResources.Instance["Label.ProgressIndicatorPage.InProgress"]}{Environment.NewLine}";

    /// <summary>
    /// Gets and sets the status of the currently executed operation
    /// </summary>
    public string StatusMessage
    {
        get => _statusMessage;
        set => SetProperty(ref _statusMessage, value);
    }
    string _statusMessage = string.Empty;

    public SuccessViewModel()
    {
        OperationStatusMessageHelper.StatusChanged += OperationStatusMessageHelper_StatusChanged;
    }

    private void OperationStatusMessageHelper_StatusChanged(object sender, string e)
    {
        StatusMessage = e;
    }
}
