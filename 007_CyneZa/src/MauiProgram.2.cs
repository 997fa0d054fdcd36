using System;
using System.IO;
using CoreAnimation;
using CommunityToolkit.Maui;
using Valvavan.BLE.Mobile;
using Valvavan.BLE.Mobile.Interface;
using MauiApplication = Microsoft.Maui.Controls.Application;
using CyneZa.Communication;
using CyneZa.Communication.Authorization;
using CyneZa.Controls;
using CyneZa.DAL.FileManager;
using CyneZa.DAL.Interfaces;
using CyneZa.DAL.Serializer;
using CyneZa.Infrastructure.Data;
using CyneZa.Interfaces.Modules;
using CyneZa.Interfaces.Services;
using CyneZa.Models;
using CyneZa.Modules;
using CyneZa.Modules.AppStartup;
using CyneZa.Modules.Ble;
using CyneZa.Modules.Ble.Services;
using CyneZa.Modules.SSO.Services;
using CyneZa.Modules.UserProfiles;
using CyneZa.Modules.VersionCompatibility;
using CyneZa.Pages;
using CyneZa.Pages.PinPages;
using CyneZa.Pages.ScannerPages;
using CyneZa.Platforms.iOS.Renderers;
using CyneZa.Popups;
using CyneZa.Popups.LanguageSettings;
using CyneZa.Popups.OfflinePasswordPopup;
using CyneZa.Popups.SharedAccountSelectionPopup;
using CyneZa.Services;
using CyneZa.Utils;
using CyneZa.ViewModels;
using CyneZa.ViewModels.Controls;
using CyneZa.ViewModels.PinViewModels;
using CyneZa.ViewModels.ScannerViewModels;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Hosting;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Storage;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Mopups.Hosting;
using MetroLog.Maui;
using MetroLog.MicrosoftExtensions;
using MetroLog.Operators;
using SkiaSharp.Views.Maui.Controls.Hosting;
using Plugin.Maui.ShellTabBarBadge;
using BarcodeScanning;
#if IOS || MACCATALYST
using CyneZa.Platforms.iOS.Handlers;
using CyneZa.Platforms.iOS.Services;
#endif

namespace CyneZa
{
    public static class MauiProgram
    {
        public static MauiApp CreateMauiApp()
        {
            var builder = MauiApp.CreateBuilder();
            builder.UseMauiApp<App>()
                .ConfigureFonts(fonts =>
                {
                    fonts.AddFont("montserrat_bold.ttf", "Montserrat-Bold");
                    fonts.AddFont("montserrat_regular.ttf", "Montserrat");
                    fonts.AddFont("materialdesignicons-webfont.ttf", "MaterialDesignIcons"); // Material Design Icons
                })
                .UseTabBarBadge()
                .UseBarcodeScanning()
                .ConfigureMauiHandlers(handlers =>
                {
#if IOS || MACCATALYST
                    handlers.AddHandler(typeof(Shell), typeof(BadgeAwareShellCustomRenderer));
                    handlers.AddHandler(typeof(CustomEntry), typeof(CustomEntryHandler));
                    handlers.AddHandler(typeof(Picker), typeof(CustomPickerHandler));
#endif
                })
                .UseSkiaSharp()
                .ConfigureMopups();

            if (OperatingSystem.IsIOSVersionAtLeast(15))
            {
                builder.UseMauiCommunityToolkit();
            }

            ConfigureDatabase(builder.Services);

            builder.Logging
                .AddFilter("Microsoft.Maui.Controls.Xaml.Diagnostics.BindingDiagnostics", LogLevel.None) // Suppress XAML binding diagnostics spam
                .AddFilter("Microsoft.EntityFrameworkCore", LogLevel.Warning) // Suppress EF Core SQL query logging
                .AddFilter("Microsoft.Maui.Controls", LogLevel.Error) // Suppress MAUI framework noise
                .AddFilter("Microsoft.Maui.FontImageSourceService", _ =>
                {
                    return CyneZa.Utils.RepeatingFailureLogThrottle.ShouldLog();
                })
                .AddStreamingFileLogger(options =>
                {
                    options.RetainDays = 2;
                    options.FolderPath = Path.Combine(Microsoft.Maui.Storage.FileSystem.CacheDirectory, "Logs");
                })
                .AddInMemoryLogger(options =>
                {
                    options.MinLevel = LogLevel.Debug;
                });

            Action<IButtonHandler, IButton> ClipButtonToCornerRadius = (handler, button) =>
            {
#if IOS || MACCATALYST
                var gradientColorsView = (UIKit.UIView)handler.PlatformView;
                CALayer layer = gradientColorsView.Layer;
                layer.MasksToBounds = layer.CornerRadius > 0;
#endif
            };

            builder.Services.AddSingleton<ILogOperatorRetriever>(LogOperatorRetriever.Instance);

            builder.Services
                // Generic Operations
                .AddScoped(typeof(ISerializer<>), typeof(Serializer<>))
                .AddScoped(typeof(IFileManager<>), typeof(FileManager<>))
                .AddScoped(typeof(ISecureFileManager<>), typeof(SecureFileManager<>))

                // Services
                .AddTransient<IWebApiClient, WebApiClient>()
                .AddTransient<IAuthenticationService, AuthenticationService>()
                .AddTransient<IWipeDataService, WipeDataService>()
                .AddTransient<IPhoneInfoService, PhoneInfoService>()
                .AddTransient<IEncryptionService, EncryptionService>()
                .AddTransient<IVscWsCredentialsService, VscWsCredentialsService>()
                .AddTransient<IToastsManager, ToastsManager>()
                .AddTransient<IWorkstationAccountsService, WorkstationAccountsService>()
                .AddTransient<IPasswordBasedWsCredentialsService, PasswordBasedWsCredentialsService>()
                .AddTransient<IFlowsDirector, FlowsDirector>()
                .AddTransient<IOtpCodeProviderService, OtpCodeProviderService>()
                .AddTransient<IGenericOperationsFactory, GenericOperationsFactory>()
                .AddTransient<IOtpEntriesService, OtpEntriesService>()
                .AddTransient<IAppCenterService, AppCenterService>()
                .AddTransient<IDiagnosticService, DiagnosticService>()
                .AddTransient<IAuthenticatorFido2CredentialsService, AuthenticatorFido2CredentialsService>()
                .AddTransient<IValvavanSSOAccountService, ValvavanSSOAccountService>()
                .AddTransient<ISSOAccountsService, SSOAccountsService>()
                .AddTransient<IVersionCompatibilityService, VersionCompatibilityService>()
                .AddSingleton<INotificationService, NotificationService>()

                // Server Sync
                .AddTransient<ISSOAccountSynchronizationService, SSOAccountSynchronizationService>()
                
                // Singletons
                .AddSingleton<ISignalRConnectionService, SignalRConnectionService>()
                .AddSingleton<IPermissionService, MauiPermissionService>()
                .AddSingleton<INotificationPermissionService, NotificationPermissionService>()
#if IOS || MACCATALYST
                .AddSingleton<IPlatformService, MauiPlatformService>()

                // BLE
                .AddSingleton<IBleDeviceInfo, MauiDeviceInfo>()
                .AddSingleton<IBleCentralAdapter, BleCentralAdapter>()
                .AddSingleton<IBluetoothRadioMonitor, BluetoothRadioMonitor>()
                .AddSingleton<BluetoothService>()
                .AddSingleton<BleWorkstationUnlockMarkerCoordinator>()
                .AddSingleton<ILinkNotificationCoordinator, LinkNotificationCoordinator>()
                .AddSingleton<INativeNfcService, NfcService>()
                .AddSingleton<IBrowserForegroundService, BrowserForegroundService>()
                .AddSingleton<IWorkstationOperationStateService, WorkstationOperationStateService>()
                .AddTransient<IWorkstationBleOperationsService, WorkstationBleOperationsService>()
#endif
                .AddSingleton<DAL.Interfaces.FileSystem.IFileSystem, DAL.Abstractions.FileSystem>()
                .AddSingleton<INavigationService, NavigationService>()
                .AddTransient<IHesAuthTokenProvider, HesAuthTokenProvider>()
                .AddTransient<IAuthTokenProvider, AuthTokenProvider>()
                .AddSingleton<IPopUpsManager, PopUpsManager>()
                .AddSingleton<IHesConnectionsManager, HesConnectionsManager>()
                .AddSingleton<RSAKeysHelper>()
                .AddTransient<Fido2AuthenticationHelper>()
                .AddTransient<EncryptionInitializationHelper>()
                .AddSingleton<IFido2SignInRequestCoordinator, Fido2SignInRequestCoordinator>()
                .AddSingleton<IServerTasksExecutor, ServerTasksExecutor>()
                .AddSingleton<IServerInitializationCoordinator, ServerInitializationCoordinator>()
                .AddSingleton<IAppStartupBackgroundTaskExecutor, AppStartupBackgroundTaskExecutor>()
                .AddSingleton<IUserProfileService, UserProfileService>()
                .AddSingleton<IAppSessionLifetimeTracker, AppSessionLifetimeTracker>()
                .AddSingleton<IAppStartupHandler, AppStartupHandler>()
                .AddSingleton<IAppClosedTeardown, AppClosedTeardown>()
                
                // Pages
                .AddTransient<OnboardingPage>()
                .AddTransient<SetPinPage>()
                .AddTransient<ConfirmPinPage>()
                .AddTransient<BiometricEnablingPage>()
                .AddTransient<RegistrationScannerPage>()
                .AddTransient<GenericOperationPage>()
                .AddTransient<MainScannerPage>()
                .AddTransient<WorkstationsPage>()
                .AddTransient<SettingsPage>()
                .AddTransient<LoginPage>()
                .AddTransient<ChangePinPage>()
                .AddTransient<AboutAppPage>()
                .AddTransient<UpdateRequiredPage>()
                .AddTransient<SignInCompletedPage>()
                .AddTransient<AppShell>()
                .AddTransient<OtpScannerPage>()
                .AddTransient<AddOtpManuallyPage>()
                .AddTransient<EditOtpEntryPage>()
                .AddTransient<CreateNewPACredentialsPage>()
                .AddTransient<AddWorkstationScannerPage>()
                .AddTransient<EditWorkstationAccountPage>()
                .AddTransient<VscCredentialsInfoPage>()
                .AddTransient<WorkstationUnlockAccountSelectionPage>()
                .AddTransient<WorkstationUnlockScannerPage>()
                .AddTransient<SSOAccountsPage>()
                .AddTransient<SSOAccountInfoPage>()
                .AddTransient<SSOAccountSelectionPage>()
                .AddTransient<SSOAccountLinkingToWorkstationPage>()
                .AddTransient<LoadingPopup>()
                .AddTransient<NfcConfigurationScannerPage>()
                .AddTransient<NfcProgrammingPage>()
                .AddTransient<AccountsPage>()
                .AddTransient<AdvancedSettingsPage>()
                .AddTransient<InterfaceSettingsPage>()
                .AddTransient<SecuritySettingsPage>()
                .AddTransient<NotificationsPage>()
                .AddTransient<BluetoothPermissionPrimerPage>()

                // ViewModels
                .AddTransient<OnboardingViewModel>()
                .AddTransient<SetPinViewModel>()
                .AddTransient<ConfirmPinViewModel>()
                .AddTransient<BiometricEnablingViewModel>()
                .AddTransient<RegistrationScannerViewModel>()
                .AddTransient<GenericOperationViewModel>()
                .AddTransient<MainScannerViewModel>()
                .AddTransient<WorkstationsViewModel>()
                .AddTransient<SettingsViewModel>()
                .AddTransient<LoginViewModel>()
                .AddTransient<ChangePinViewModel>()
                .AddTransient<AboutAppViewModel>()
                .AddTransient<UpdateRequiredViewModel>()
                .AddTransient<SignInCompletedViewModel>()
                .AddTransient<OtpScannerViewModel>()
                .AddTransient<AddOtpManuallyViewModel>()
                .AddTransient<EditOtpEntryViewModel>()
                .AddTransient<CreateNewPACredentialsViewModel>()
                .AddTransient<WorkstationAccountsViewModel>()
                .AddTransient<AddWorkstationScannerViewModel>()
                .AddTransient<EditWorkstationAccountViewModel>()
                .AddTransient<VscCredentialsInfoViewModel>()
                .AddTransient<WorkstationUnlockAccountSelectionViewModel>()
                .AddTransient<WorkstationUnlockScannerViewModel>()
                .AddTransient<SSOAccountsViewModel>()
                .AddTransient<SSOAccountInfoViewModel>()
                .AddTransient<SSOAccountSelectionViewModel>()
                .AddTransient<SSOAccountLinkingToWorkstationViewModel>()
                .AddTransient<NfcConfigurationScannerViewModel>()
                .AddTransient<NfcProgrammingViewModel>()
                .AddTransient<AccountsViewModel>()
                .AddTransient<AdvancedSettingsViewModel>()
                .AddTransient<InterfaceSettingsViewModel>()
                .AddTransient<SecuritySettingsViewModel>()
                .AddTransient<CredentialsViewModel>()
                .AddTransient<NotificationsViewModel>()
                .AddTransient<BluetoothPermissionPrimerViewModel>()

                // Popups
                .AddTransient<OfflinePasswordPopup>()
                .AddTransient<LanguageSettingsPopup>()
                .AddTransient<SharedAccountSelectionPopup>()
                .AddTransient<OfflinePasswordViewModel>()
                .AddTransient<LanguageSettingsViewModel>()
                .AddTransient<SharedAccountSelectionPopupViewModel>();

            ButtonHandler.Mapper.AppendToMapping("Background", ClipButtonToCornerRadius);
            ButtonHandler.Mapper.AppendToMapping("CornerRadius", ClipButtonToCornerRadius);
            ToolbarHandler.Mapper.AppendToMapping("ToolbarItems", (h, v) => { });

            return builder.Build();
        }

        private static void ConfigureDatabase(IServiceCollection services)
        {
            var dbPath = Path.Combine(Microsoft.Maui.Storage.FileSystem.AppDataDirectory, "valvavan.db");

            services.AddDbContext<ApplicationContext>(options =>
                options.UseSqlite($"Data Source={dbPath}"),
                ServiceLifetime.Scoped,
                ServiceLifetime.Singleton
            );

            services.AddDbContextFactory<ApplicationContext>(options =>
                options.UseSqlite($"Data Source={dbPath}"),
                ServiceLifetime.Singleton);
        }
    }
}
