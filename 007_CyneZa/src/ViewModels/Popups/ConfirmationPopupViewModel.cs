using CyneZa.Interfaces.Modules;
using CyneZa.ViewModels;
using System.Windows.Input;

namespace CyneZa.Popups.ConfirmationPopup;

/// <summary>
/// Built by PopUpsManager.ShowConfirmationPopup. Either button closes the popup first and then
/// runs its action; without a cancel action, cancelling only closes it.
/// </summary>
public class ConfirmationPopupViewModel : ViewModelBase
{
    private readonly Func<Task> _confirmAction;
    private readonly Func<Task> _cancelAction;
    private readonly IPopUpsManager _popUpsManager;
    private int _isClosed;

    public string Title { get; }
    public string Description { get; }
    public string ConfirmButtonText { get; }
    public string CancelButtonText { get; }
    public bool IsCritical { get; }

    public ICommand ConfirmCommand { get; }
    public ICommand CancelCommand { get; }

    public ConfirmationPopupViewModel(string title, string description, string confirmButtonText, string cancelButtonText,
        Func<Task> confirmAction, Func<Task> cancelAction, bool isCritical, IPopUpsManager popUpsManager)
    {
        Title = title;
        Description = description;
        ConfirmButtonText = confirmButtonText;
        CancelButtonText = cancelButtonText;
        _confirmAction = confirmAction;
        _cancelAction = cancelAction;
        IsCritical = isCritical;
        _popUpsManager = popUpsManager;

        ConfirmCommand = new Command(async () => await CloseAndRun(_confirmAction));
        CancelCommand = new Command(async () => await CloseAndRun(_cancelAction));
    }

    async Task CloseAndRun(Func<Task> action)
    {
        // A second tap while the popup closes runs nothing.
        if (Interlocked.Exchange(ref _isClosed, 1) == 1)
            return;

        await _popUpsManager.ClosePopups<ConfirmationPopup>();
        if (action != null)
            await action();
    }
}
