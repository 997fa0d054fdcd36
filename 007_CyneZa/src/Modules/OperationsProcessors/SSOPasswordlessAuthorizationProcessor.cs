/*
 * Builds the confirmation model for a passwordless SSO sign-in and runs the sign-in when that
 * model starts it. GetModel pairs the stored user name and a localized prompt with two callbacks:
 * Start, which captures the session id, and OnSuccess. Start reads the vault and domain user ids
 * from preferences, calls SoftwareVaultAuth, and turns the outcome into an OperationResult: 3000
 * for success, 5000 for every failure. Each failure goes through OnError, and success leads to the
 * Accounts tab.
 */
using System.Net.Http;
using System.Security.Authentication;
using CyneZa.Communication;
using CyneZa.Interfaces.Services;
using CyneZa.Localization;
using CyneZa.Models;
using Valvavan.SDK.Communication;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Storage;

namespace CyneZa.Modules.OperationsProcessors
{
    class SSOPasswordlessAuthorizationProcessor
    {
        readonly INavigationService _navigationService;
        readonly IHesApiRequests _apiRequests;
        readonly HesMobileConnection _hesMobileConnection;
        readonly IAppCenterService _appCenterService;
        readonly ILogger _log;

        public SSOPasswordlessAuthorizationProcessor(IHesApiRequests apiRequests,
                                                     HesMobileConnection hesMobileConnection,
                                                     INavigationService navigationService,
                                                     IAppCenterService appCenterService,
                                                     ILogger log)
        {
            _apiRequests = apiRequests;
            _hesMobileConnection = hesMobileConnection;
            _navigationService = navigationService;
            _appCenterService = appCenterService;
            _log = log;
        }

        public GenericOperationModel GetModel(string sessionId)
        {
            // Start is wrapped in a lambda, so the sign-in runs only when the model invokes it; if
            // no user name is stored, an empty string is shown.
            GenericOperationModel model = new GenericOperationModel(
                Preferences.Get(Defines.USER_NAME_KEY, string.Empty),
                LocalizedResources.Instance["Label.PasswordlessAuthConfirmPage.Content"],
                () => Start(sessionId),
                OnSuccess);
            return model;
        }

        async Task<OperationResult> Start(string sessionId)
        {
            try
            {
                // Missing preference keys give empty strings, which are passed to
                // SoftwareVaultAuth unchanged.
                var swVaultId = Preferences.Get(Defines.SW_VAULT_ID_KEY, string.Empty);
                var domainUserId = Preferences.Get(Defines.DOMAIN_USER_ID_KEY, string.Empty);
                await _hesMobileConnection.SoftwareVaultAuth(sessionId, swVaultId, domainUserId);

                _appCenterService.TrackEvent("SuccessfulSSOSignIn");

                return new OperationResult(true, LocalizedResources.Instance["Label.ProgressIndicatorPage.Success"], 3000);
            }
            catch (HesException e)
            {
                OnError(e);
                string message = string.Empty;

                // A disconnected-workstation code gets a localized message; any other HesException
                // shows its own message text.
                if (e.ErrorCode == ValvavanErrorCode.HesPcUnlockDisconnected)
                    message = LocalizedResources.Instance["HesException.NoConnectionWithWorkstation"];
                else
                    message = e.Message;

                return new OperationResult(false, message, 5000);
            }
            catch (ValvavanException ex) when(ex.ErrorCode == ValvavanErrorCode.HesNotConnected)
            {
                OnError(ex);
                return new OperationResult(false, LocalizedResources.Instance["ValvavanException.HesNotConnected"], 5000);
            }
            catch (HttpRequestException e)
            {
                OnError(e);
                string message = string.Empty;
                // An AuthenticationException inside the HTTP error is reported as a failed
                // certificate check; other HTTP errors show their own message.
                if (e.InnerException is AuthenticationException)
                    message = LocalizedResources.Instance["Exception.CertificateVerificationFailed"];
                else
                    message = e.Message;

                return new OperationResult(false, message, 5000);
            }
            catch (TimeoutException e)
            {
                OnError(e);
                return new OperationResult(false, LocalizedResources.Instance["Exception.Timeout"], 5000);
            }
            catch (Exception e)
            {
                OnError(e);
                return new OperationResult(false, LocalizedResources.Instance["Exception.Generic"], 5000);
            }
        }

        /// <summary>
        /// Every catch in Start calls this before building its result: it logs only the message,
        /// reports the full exception, and records a FailedSSOSignIn event.
        /// </summary>
        void OnError(Exception ex)
        {
            _log.LogError(ex.Message);

            _appCenterService.TrackError(ex);
            _appCenterService.TrackEvent("FailedSSOSignIn");
        }

        /// <summary>
        /// Passed to the model as its success callback.
        /// </summary>
        async Task OnSuccess()
        {
            await _navigationService.NavigateToTab(TabPages.Accounts);
        }
    }
}
