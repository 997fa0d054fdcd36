/*
 * Shows exceptions to the user as "Error" alerts. HandleError starts an alert without waiting for
 * it and writes any alert failure to debug output. The semaphore lets only one such alert show at
 * a time, while HandleErrorAsync bypasses it and shows its alert on the main page.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;

namespace CyneZa.Services
{
    public class ModalErrorHandler : IErrorHandler
    {
        private System.Threading.SemaphoreSlim _semaphore = new System.Threading.SemaphoreSlim(1, 1);

        public void HandleError(Exception ex)
        {
            _ = DisplayAlertObserved(ex);
        }

        private async Task DisplayAlertObserved(Exception ex)
        {
            try
            {
                await DisplayAlert(ex);
            }
            catch (Exception alertEx)
            {
                System.Diagnostics.Debug.WriteLine(alertEx);
            }
        }

        public async Task HandleErrorAsync(Exception ex)
        {
            await Application.Current.MainPage.DisplayAlert("Error", ex.Message, "OK");
        }

        /// <summary>
        /// When Shell.Current is null, no alert is shown; the semaphore is released either way.
        /// </summary>
        private async Task DisplayAlert(Exception ex)
        {
            try
            {
                await _semaphore.WaitAsync();

                var shell = Shell.Current;
                if (shell != null)
                {
                    await shell.DisplayAlert("Error", ex.Message, "OK");
                }
            }
            finally
            {
                _semaphore.Release();
            }
        }
    }
}
