/*
 * Reacts to server notifications that workstation authentication was turned off by the user.
 * Initialize puts that message type on the messenger's whitelist and subscribes to incoming
 * messages, and nothing is handled until it has been called. Each incoming message is processed on
 * a thread-pool task. A matching message deletes the stored credentials with the same Vsc name. On
 * the main thread it then closes the credentials info page if that page is visible, broadcasts a
 * collection-changed message, and shows an error toast naming the user.
 */
using CommunityToolkit.Mvvm.Messaging;
using Valvavan.SharedMessages;
using Valvavan.SharedMessages.VscProvisioning;
using CyneZa.Communication.ServerMessaging;
using CyneZa.Interfaces.Modules;
using CyneZa.Interfaces.Services;
using CyneZa.Localization;
using CyneZa.Messages;
using CyneZa.Pages;
using CyneZa.Utils;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using System.Threading.Tasks;


namespace CyneZa.Modules
{
    public class SharedMessagesHandler : ISharedMessagesHandler
    {
        readonly IVscWsCredentialsService _vscAuthCredentialsService;
        readonly IToastsManager _toastsManager;
        readonly IHesMessenger _serverMessenger;

        readonly INavigationService _navigationService;

        readonly ILogger<SharedMessagesHandler> _log;

        public SharedMessagesHandler(IVscWsCredentialsService vscAuthCredentialsService, IToastsManager toastsManager,
                                     IHesMessenger serverMessenger, INavigationService navigationService, ILogger<SharedMessagesHandler> log)
        {
            _vscAuthCredentialsService = vscAuthCredentialsService;
            _toastsManager = toastsManager;
            _serverMessenger = serverMessenger;

            _navigationService = navigationService;
            _log = log;
        }

        public void Initialize()
        {
            // Registers the one message type this handler acts on, before subscribing to the
            // messenger's event.
            _serverMessenger.AddTypeToWhitelist(typeof(VscAuthDisabledByUserSharedMessage));
            _serverMessenger.MessageReceived += ServerMessenger_MessageReceived;
        }

        private void ServerMessenger_MessageReceived(object sender, object obj)
        {
            // Hands the work to the thread pool so the event callback returns at once; because
            // nothing awaits this task, exceptions are caught and logged inside it.
            Task.Run(async () =>
            {
                try
                {
                    // Messages of any other type are ignored without logging.
                    if (obj is VscAuthDisabledByUserSharedMessage vscAuthDisabledByUserMsg)
                    {
                        await OnVscAuthDisabledByUser(vscAuthDisabledByUserMsg);
                    }
                }
                catch (Exception ex)
                {
                    _log.LogError(ex, "Failed to handle server message");
                }
            });
        }

        private async Task OnVscAuthDisabledByUser(VscAuthDisabledByUserSharedMessage msg)
        {
            var allCredentials = await _vscAuthCredentialsService.GetAllVscCredentialsAsync();
            // Only the first credential whose VscName equals the message's name is deleted; any
            // further entries with that name remain.
            var credentialsToDisable = allCredentials.FirstOrDefault(c => c.VscName == msg.VscName);

            if (credentialsToDisable != null)
            {
                await _vscAuthCredentialsService.DeleteVscCredentialsAsync(credentialsToDisable);

                // Reading the navigation stack, closing pages and sending the broadcast are
                // marshalled to the main thread.
                await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    var navStack = AppWindow.RootPage?.Navigation?.NavigationStack;
                    var lastPage = navStack?.LastOrDefault();
                    // With three pages on the stack this is the page at index 1, directly under
                    // the top one; with fewer than two pages it is null.
                    var beforeLastPage = navStack?.Count > 1 ? navStack?[navStack.Count - 2] : null;
                    // Closes the pages when the info page is on top, or when it sits directly
                    // under an operation page; the info page is closed first, then the operation
                    // page.
                    if (lastPage is VscCredentialsInfoPage || (lastPage is GenericOperationPage && beforeLastPage is VscCredentialsInfoPage))
                    {
                        await _navigationService.Close<VscCredentialsInfoPage>(true);
                        await _navigationService.Close<GenericOperationPage>(true);
                    }
                    // Sent whether or not any page was closed, so listeners can reload the
                    // credentials collection.
                    WeakReferenceMessenger.Default.Send(new CredentialsCollectionChangedMessage());
                });

                // Runs after the main-thread block has finished, and passes the deleted entry's
                // UserName into the localized format string.
                _toastsManager.ShowErrorToast(string.Format(LocalizedResources.Instance["Toast.Error.WorkstationDeleted"],
                    credentialsToDisable.UserName));
            }
            else
            {
                // No stored credentials matched, so nothing is deleted and no UI change or toast
                // follows.
                _log.LogInformation("Credentials with such Vsc Name not found: " + msg.VscName);
            }
        }
    }
}
