namespace CyneZa.Services
{
    /// <summary>
    /// Shows an error to the user (ModalErrorHandler shows it in an alert).
    /// </summary>
    public interface IErrorHandler
    {
        void HandleError(Exception ex);

        Task HandleErrorAsync(Exception ex);
    }
}
