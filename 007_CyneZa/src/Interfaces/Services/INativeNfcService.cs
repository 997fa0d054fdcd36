using CyneZa.Models.NFC;

namespace CyneZa.Interfaces.Services;

public interface INativeNfcService
{
    /// <summary>
    /// Gets current NFC status.
    /// </summary>
    NfcStatus NfcStatus { get; }

    /// <summary>
    /// Gets the connected NTAG model. Prompts the user to tap the tag if it hasn't been connected yet.
    /// </summary>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>The connected NTAG model.</returns>
    /// <exception cref="MessageException">If something goes wrong, the exception will be thrown with the user-friendly message.</exception>
    /// <exception cref="OperationCanceledException">If the operation is canceled.</exception>
    Task<NtagModel> GetNtagModelAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Completes the NFC operation and notifies the iOS system.
    /// On Android this method does nothing.
    /// </summary>
    /// <param name="isSuccess">A value indicating whether the command was completed successfully. This will be displayed to the user.</param>
    /// <param name="resultMessage">The message that will be displayed to the user.</param>
    void DisposeConnectedTag(bool isSuccess, string? resultMessage);

    /// <summary>
    /// Writes the URL to the connected NFC tag.
    /// </summary>
    /// <param name="url">The URL.</param>
    /// <param name="alertMessage">The message that will be displayed to the user after the write operation is completed. If not specified, a default message will be displayed.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <exception cref="ArgumentException">Thrown if the URL is null or empty.</exception>
    /// <exception cref="ArgumentNullException">Thrown if the URL is null.</exception>
    /// <exception cref="MessageException">If something goes wrong, the exception will be thrown with the user-friendly message.</exception>
    /// <exception cref="OperationCanceledException">If the operation is canceled.</exception>
    Task SendUrlAsync(string url, string alertMessage = "", CancellationToken cancellationToken = default);

    /// <summary>
    /// Sets the password of the connected NFC tag. The tag will be made password-protected and only readable.
    /// </summary>
    /// <param name="password">The password.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>The result of the operation. True if the password was set successfully, false otherwise.</returns>
    /// <exception cref="MessageException">If something goes wrong, the exception will be thrown with the user-friendly message.</exception>
    /// <exception cref="OperationCanceledException">If the operation is canceled.</exception>
    Task<bool> SetPasswordAsync(byte[] password, CancellationToken cancellationToken = default);

    /// <summary>
    /// Checks whether the connected NFC tag is password-protected.
    /// </summary>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>True if the tag is password-protected, false otherwise.</returns>
    /// <exception cref="MessageException">If something goes wrong, the exception will be thrown with the user-friendly message.</exception>
    /// <exception cref="OperationCanceledException">If the operation is canceled.</exception>
    Task<bool> IsPasswordProtectedAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Removes the connected NFC tag from the password-protected mode.
    /// </summary>
    /// <param name="password">The password.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>The result of the operation. True if the password was removed successfully, false otherwise.</returns>
    /// <exception cref="MessageException">If something goes wrong, the exception will be thrown with the user-friendly message.</exception>
    /// <exception cref="OperationCanceledException">If the operation is canceled.</exception>
    Task<bool> RemovePasswordAsync(byte[] password, CancellationToken cancellationToken = default);
}
