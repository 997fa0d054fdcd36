using System;
using System.IO;
using CommunityToolkit.Maui;
using Valvavan.BLE.Mobile;
using Valvavan.BLE.Mobile.Interface;
using CyneZa.Auth;
using CyneZa.Communication;
using CyneZa.Communication.Authorization;
using CyneZa.DAL.FileManager;
using CyneZa.DAL.Interfaces;
using CyneZa.DAL.Interfaces.FileSystem;
using CyneZa.DAL.Serializer;
using CyneZa.Infrastructure.Data;
using CyneZa.Interfaces.Modules;
using CyneZa.Interfaces.Services;
using CyneZa.Modules;
using CyneZa.Modules.AppStartup;
using CyneZa.Modules.Ble;
using CyneZa.Modules.Ble.Services;
using CyneZa.Modules.SSO.Services;
using CyneZa.Modules.UserProfiles;
using CyneZa.MasterKey;
#if IOS
using CyneZa.Platforms.iOS.Security;
#endif
using CyneZa.Popups.LanguageSettings;
using CyneZa.Popups.OfflinePasswordPopup;
using CyneZa.Popups.SharedAccountSelectionPopup;
using CyneZa.Modules.VersionCompatibility;
using CyneZa.Services;
using CyneZa.Utils;
using CyneZa.Sessions;
using CyneZa.Security;
using CyneZa.Pages;
using CyneZa.Pages.PinPages;
using CyneZa.Pages.ScannerPages;
using CyneZa.Popups;
#if IOS
using CyneZa.Platforms.iOS.Handlers;
using CyneZa.Platforms.iOS.Renderers;
using CyneZa.Platforms.iOS.Services;
#endif
using CyneZa.Controls;
using CyneZa.Settings;
using CyneZa.ViewModels;
using CyneZa.ViewModels.PinViewModels;
using CyneZa.ViewModels.ScannerViewModels;
using CyneZa.ViewModels.Controls;
using CyneZa.Infrastructure;
using BarcodeScanning;
using SkiaSharp;
using SkiaSharp.Views.Maui.Controls.Hosting;
using Plugin.Maui.ShellTabBarBadge;
using Mopups.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.EntityFrameworkCore;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Hosting;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Hosting;
using Microsoft.Maui.Storage;
using MetroLog.MicrosoftExtensions;

namespace CyneZa
{
    /// <summary>
    /// Composition root for the iOS app. It builds the settings store, the database, logging and
    /// every service, page, popup and view model.
    /// </summary>
    public static class MauiProgram
    {
        /// <summary>
        /// Order matters here. Keychain accessibility and the settings store are set before
        /// anything is registered or resolved, and the button mapper changes apply to every button
        /// in the app.
        /// </summary>
        public static MauiApp CreateMauiApp()
        {
            // Applies to every SecureStorage write from here on, including the token store, the
            // attempt counter and the wrap entries. Items can be read once the device has been
            // unlocked after boot, even while it is locked, and they never move to another device.
            // It must run before any value is stored, because items keep the accessibility they
            // were written with.
#if IOS
            SecureStorage.DefaultAccessible = global::Security.SecAccessible.AfterFirstUnlockThisDeviceOnly;
#endif

            var builder = MauiApp.CreateBuilder();
            // Runs first so the static AppSettings.Store is set before any code can read settings.
            ConfigureSettings(builder.Services);

            builder
                .UseMauiApp<App>()
                .ConfigureFonts(fonts =>
                {
                    fonts.AddFont("montserrat_bold.ttf", "Montserrat-Bold");
                    fonts.AddFont("montserrat_regular.ttf", "Montserrat");
                    fonts.AddFont("materialdesignicons-webfont.ttf", "MaterialDesignIcons");
                })
                .UseTabBarBadge()
                .UseBarcodeScanning()
                .ConfigureMauiHandlers(handlers =>
                {
                    // These replace the default handlers for every Shell, CustomEntry and Picker
                    // in the app, not just selected instances.
#if IOS
                    handlers.AddHandler(typeof(Shell), typeof(BadgeAwareShellCustomRenderer));
                    handlers.AddHandler(typeof(CustomEntry), typeof(CustomEntryHandler));
                    handlers.AddHandler(typeof(Picker), typeof(CustomPickerHandler));
#endif
                })
                .UseSkiaSharp()
                .ConfigureMopups();

            // Below iOS 15 the toolkit is never registered, so toolkit behaviors and views cannot
            // be relied on there.
            if (OperatingSystem.IsIOSVersionAtLeast(15))
                builder.UseMauiCommunityToolkit();

            ConfigureDatabase(builder.Services);

            // Binding diagnostics are silenced entirely, and EF Core logs only warnings and above.
            // Font image source messages ignore their level and are let through only when
            // RepeatingFailureLogThrottle allows it.
            builder.Logging
                .AddFilter("Microsoft.Maui.Controls.Xaml.Diagnostics.BindingDiagnostics", LogLevel.None)
                .AddFilter("Microsoft.EntityFrameworkCore", LogLevel.Warning)
                .AddFilter("Microsoft.Maui.Controls", LogLevel.Error)
                .AddFilter("Microsoft.Maui.FontImageSourceService", _ => RepeatingFailureLogThrottle.ShouldLog())
                .AddStreamingFileLogger(options => {
                    // Log files are kept for two days in the cache directory, which the system may
                    // also purge on its own.
                    options.RetainDays = 2;
                    options.FolderPath = Path.Combine(FileSystem.CacheDirectory, "Logs");
                })
                .AddInMemoryLogger(options => options.MinLevel = LogLevel.Debug);

            // The existing static instance is registered, so code resolving it from DI and
            // MetroLog share one retriever.
            builder.Services.AddSingleton<MetroLog.Operators.ILogOperatorRetriever>(
                MetroLog.Operators.LogOperatorRetriever.Instance);

            // Open generic registrations cover every closed type, such as ISerializer<T> for any
            // T.
            builder.Services.AddScoped(typeof(ISerializer<>), typeof(Serializer<>));
            builder.Services.AddScoped(typeof(IFileManager<>), typeof(FileManager<>));
            builder.Services.AddScoped(typeof(ISecureFileManager<>), typeof(SecureFileManager<>));

            // Transient services get a new instance on every resolve, so they cannot hold state
            // between calls. Shared state belongs in the singletons.
            builder.Services.AddTransient<IWebApiClient, WebApiClient>();
            builder.Services.AddTransient<IAuthenticationService, AuthenticationService>();
            builder.Services.AddTransient<IWipeDataService, WipeDataService>();
            builder.Services.AddTransient<IPhoneInfoService, PhoneInfoService>();
            builder.Services.AddTransient<IEncryptionService, EncryptionService>();
            builder.Services.AddTransient<IVscWsCredentialsService, VscWsCredentialsService>();
            builder.Services.AddTransient<IToastsManager, ToastsManager>();
            builder.Services.AddTransient<IWorkstationAccountsService, WorkstationAccountsService>();
            builder.Services.AddTransient<IPasswordBasedWsCredentialsService, PasswordBasedWsCredentialsService>();
            builder.Services.AddTransient<IFlowsDirector, FlowsDirector>();
            builder.Services.AddTransient<IOtpCodeProviderService, OtpCodeProviderService>();
            builder.Services.AddTransient<IGenericOperationsFactory, GenericOperationsFactory>();
            builder.Services.AddTransient<IOtpEntriesService, OtpEntriesService>();
            builder.Services.AddTransient<IAppCenterService, AppCenterService>();
            builder.Services.AddTransient<Interfaces.Services.IDiagnosticService, DiagnosticService>();
            builder.Services.AddTransient<IAuthenticatorFido2CredentialsService, AuthenticatorFido2CredentialsService>();
            builder.Services.AddTransient<IValvavanSSOAccountService, ValvavanSSOAccountService>();
            builder.Services.AddTransient<ISSOAccountsService, SSOAccountsService>();
            builder.Services.AddTransient<IVersionCompatibilityService, VersionCompatibilityService>();
            builder.Services.AddSingleton<INotificationService, NotificationService>(); // One instance (singleton)
            builder.Services.AddTransient<ISSOAccountSynchronizationService, SSOAccountSynchronizationService>();
            builder.Services.AddSingleton<ISignalRConnectionService, SignalRConnectionService>();  // One instance (singleton)
            builder.Services.AddSingleton<IPermissionService, MauiPermissionService>(); // One instance (singleton)
            builder.Services.AddSingleton<INotificationPermissionService, NotificationPermissionService>(); // One instance (singleton)
            builder.Services.AddSingleton<IPlatformService, MauiPlatformService>(); // One instance (singleton)
            builder.Services.AddSingleton<IBleDeviceInfo, CyneZa.Modules.Ble.MauiDeviceInfo>(); // One instance (singleton)
            builder.Services.AddSingleton<IBleCentralAdapter, BleCentralAdapter>(); // One instance (singleton)
#if IOS
            builder.Services.AddSingleton<IKeepaliveHost, CyneZa.Platforms.iOS.Services.IosKeepaliveHost>(); // One instance (singleton)
            builder.Services.AddSingleton<IBluetoothRadioMonitor, CyneZa.Platforms.iOS.Services.BluetoothRadioMonitor>(); // One instance (singleton)
#else
            // Device stand-ins (stubs/Devices): keepalive host and radio monitor.
            builder.Services.AddSingleton<IKeepaliveHost, CyneZa.StandIns.KeepaliveHostStandIn>(); // One instance (singleton)
            builder.Services.AddSingleton<IBluetoothRadioMonitor, CyneZa.StandIns.BluetoothRadioMonitorStandIn>(); // One instance (singleton)
#endif
            builder.Services.AddSingleton<Valvavan.BLE.Mobile.BluetoothService>(); // One instance (singleton)
            // Registered only as its concrete type, so consumers must ask for the class itself.
            builder.Services.AddSingleton<BleWorkstationUnlockMarkerCoordinator>();
            builder.Services.AddSingleton<ILinkNotificationCoordinator, LinkNotificationCoordinator>();  // One instance (singleton)
#if IOS
            builder.Services.AddSingleton<INativeNfcService, CyneZa.Platforms.iOS.Services.NfcService>();
            builder.Services.AddSingleton<IBrowserForegroundService, CyneZa.Platforms.iOS.Services.BrowserForegroundService>();
#else
            // Device stand-ins (stubs/Devices): NFC tag and browser foreground service.
            builder.Services.AddSingleton<INativeNfcService, CyneZa.StandIns.FileNfcService>();
            builder.Services.AddSingleton<IBrowserForegroundService, CyneZa.StandIns.BrowserForegroundServiceStandIn>();
#endif
            builder.Services.AddSingleton<IWorkstationOperationStateService, WorkstationOperationStateService>();
            builder.Services.AddTransient<IWorkstationBleOperationsService, WorkstationBleOperationsService>();
            // Fully qualified because Microsoft.Maui.Storage also declares IFileSystem and
            // FileSystem.
            builder.Services.AddSingleton<DAL.Interfaces.FileSystem.IFileSystem, DAL.Abstractions.FileSystem>(); // One instance (singleton)
            builder.Services.AddSingleton<INavigationService, NavigationService>();
            builder.Services.AddTransient<IHesAuthTokenProvider, HesAuthTokenProvider>();
            // CredentialGate gets its clock from this registration.
            builder.Services.AddSingleton(TimeProvider.System);
            builder.Services.AddSingleton<DataSessions>();
            // A factory is needed because CredentialGate takes a callback. The logger is resolved
            // once and captured for the life of the singleton. The callback reports a credential
            // whose change is still waiting for its sign-ins past SlowChangeThreshold.
            builder.Services.AddSingleton<CredentialGate>(sp =>
            {
                var logger = sp.GetRequiredService<ILogger<CredentialGate>>();
                return new CredentialGate(
                    sp.GetRequiredService<DataSessions>(),
                    sp.GetRequiredService<TimeProvider>(),
                    credentialId => logger.LogWarning(
                        "Change of credential {CredentialId} still waits for its sign-ins after {Threshold}",
                        credentialId, CredentialGate.SlowChangeThreshold));
            });

            // Clip a button's rendering to its rounded shape once it has a corner radius.
            static void ClipButtonToCornerRadius(Microsoft.Maui.Handlers.IButtonHandler handler, IButton button)
            {
                // On iOS the button's platform view is a UIView, so its layer holds the corner
                // radius. Masking is turned on only when there is a radius, because masking also
                // clips the layer's shadow. With a radius of 0 masking is off and the shadow still
                // shows.
#if IOS
                var layer = ((UIKit.UIView)handler.PlatformView).Layer;
                layer.MasksToBounds = layer.CornerRadius > 0;
#endif
            }

            // Tokens go to SecureStorage, so they take the accessibility set at the top of
            // CreateMauiApp.
            builder.Services.AddSingleton<IAuthTokenStore, SecureStorageAuthTokenStore>();
            builder.Services.AddSingleton<AuthTokenRegistry>();
            builder.Services.AddTransient<IAuthTokenProvider, AuthTokenProvider>();

            //Singleton services
            builder.Services.AddSingleton<IPopUpsManager, PopUpsManager>();
            builder.Services.AddSingleton<IHesConnectionsManager, HesConnectionsManager>();
            builder.Services.AddSingleton<RSAKeysHelper>();
            builder.Services.AddTransient<Fido2AuthenticationHelper>();
            // The master key hardware, wrap entry store, attempt counter and legacy store are
            // singletons. MasterKeyService and MasterKeyMigration therefore share one instance of
            // each.
#if IOS
            builder.Services.AddSingleton<IMasterKeyHardware, IosMasterKeyHardware>();
            builder.Services.AddSingleton<IWrapEntryStore, IosWrapEntryStore>();
#else
            // Device stand-ins (stubs/Devices): master key hardware and wrap entry store.
            builder.Services.AddSingleton<IMasterKeyHardware, CyneZa.StandIns.MasterKeyHardwareStandIn>();
            builder.Services.AddSingleton<IWrapEntryStore, CyneZa.StandIns.SecureStorageWrapEntryStore>();
#endif
            builder.Services.AddSingleton<IAttemptCounter, SecureStorageAttemptCounter>();
            builder.Services.AddSingleton<ILegacyMasterKeyStore, LegacyMasterKeyStore>();
            builder.Services.AddSingleton<MasterKeyService>();
            builder.Services.AddSingleton<MasterKeyMigration>();
            builder.Services.AddSingleton<IFido2SignInRequestCoordinator, Fido2SignInRequestCoordinator>();
            builder.Services.AddSingleton<IServerTasksExecutor, ServerTasksExecutor>();
            builder.Services.AddSingleton<IServerInitializationCoordinator, ServerInitializationCoordinator>();
            builder.Services.AddSingleton<IAppStartupBackgroundTaskExecutor, AppStartupBackgroundTaskExecutor>();
            builder.Services.AddSingleton<IUserProfileService, UserProfileService>();
            builder.Services.AddSingleton<IAppSessionLifetimeTracker, AppSessionLifetimeTracker>();
            builder.Services.AddSingleton<IAppStartupHandler, AppStartupHandler>();
            builder.Services.AddSingleton<IAppClosedTeardown, AppClosedTeardown>();


            //Pages
            builder.Services.AddTransient<OnboardingPage>();
            builder.Services.AddTransient<SetPinPage>();
            builder.Services.AddTransient<ConfirmPinPage>();
            builder.Services.AddTransient<BiometricEnablingPage>();
            builder.Services.AddTransient<RegistrationScannerPage>();
            builder.Services.AddTransient<GenericOperationPage>();
            builder.Services.AddTransient<MainScannerPage>();
            builder.Services.AddTransient<WorkstationsPage>();
            builder.Services.AddTransient<SettingsPage>();
            builder.Services.AddTransient<LoginPage>();
            builder.Services.AddTransient<ChangePinPage>();
            builder.Services.AddTransient<AboutAppPage>();
            builder.Services.AddTransient<UpdateRequiredPage>();
            builder.Services.AddTransient<SignInCompletedPage>();
            builder.Services.AddTransient<AppShell>();
            builder.Services.AddTransient<OtpScannerPage>();
            builder.Services.AddTransient<AddOtpManuallyPage>();
            builder.Services.AddTransient<EditOtpEntryPage>();
            builder.Services.AddTransient<CreateNewPACredentialsPage>();
            builder.Services.AddTransient<AddWorkstationScannerPage>();
            builder.Services.AddTransient<EditWorkstationAccountPage>();
            builder.Services.AddTransient<VscCredentialsInfoPage>();
            builder.Services.AddTransient<WorkstationUnlockAccountSelectionPage>();
            builder.Services.AddTransient<WorkstationUnlockScannerPage>();
            builder.Services.AddTransient<SSOAccountsPage>();
            builder.Services.AddTransient<SSOAccountInfoPage>();
            builder.Services.AddTransient<SSOAccountSelectionPage>();
            builder.Services.AddTransient<SSOAccountLinkingToWorkstationPage>();
            // LoadingPopup is resolved through DI like the pages, with a new instance each time.
            builder.Services.AddTransient<LoadingPopup>();
            builder.Services.AddTransient<NfcConfigurationScannerPage>();
            builder.Services.AddTransient<NfcProgrammingPage>();
            builder.Services.AddTransient<AccountsPage>();
            builder.Services.AddTransient<AdvancedSettingsPage>();
            builder.Services.AddTransient<InterfaceSettingsPage>();
            builder.Services.AddTransient<SecuritySettingsPage>();
            builder.Services.AddTransient<NotificationsPage>();
            builder.Services.AddTransient<BluetoothPermissionPrimerPage>();

            //ViewModels
            builder.Services.AddTransient<OnboardingViewModel>();
            builder.Services.AddTransient<SetPinViewModel>();
            builder.Services.AddTransient<ConfirmPinViewModel>();
            builder.Services.AddTransient<BiometricEnablingViewModel>();
            builder.Services.AddTransient<RegistrationScannerViewModel>();
            builder.Services.AddTransient<GenericOperationViewModel>();
            builder.Services.AddTransient<MainScannerViewModel>();
            builder.Services.AddTransient<WorkstationsViewModel>();
            builder.Services.AddTransient<SettingsViewModel>();
            builder.Services.AddTransient<LoginViewModel>();
            builder.Services.AddTransient<ChangePinViewModel>();
            builder.Services.AddTransient<AboutAppViewModel>();
            builder.Services.AddTransient<UpdateRequiredViewModel>();
            builder.Services.AddTransient<SignInCompletedViewModel>();
            builder.Services.AddTransient<OtpScannerViewModel>();
            builder.Services.AddTransient<AddOtpManuallyViewModel>();
            builder.Services.AddTransient<EditOtpEntryViewModel>();
            builder.Services.AddTransient<CreateNewPACredentialsViewModel>();
            builder.Services.AddTransient<WorkstationAccountsViewModel>();
            builder.Services.AddTransient<AddWorkstationScannerViewModel>();
            builder.Services.AddTransient<EditWorkstationAccountViewModel>();
            builder.Services.AddTransient<VscCredentialsInfoViewModel>();
            builder.Services.AddTransient<WorkstationUnlockAccountSelectionViewModel>();
            builder.Services.AddTransient<WorkstationUnlockScannerViewModel>();
            builder.Services.AddTransient<SSOAccountsViewModel>();
            builder.Services.AddTransient<SSOAccountInfoViewModel>();
            builder.Services.AddTransient<SSOAccountSelectionViewModel>();
            builder.Services.AddTransient<SSOAccountLinkingToWorkstationViewModel>();
            builder.Services.AddTransient<NfcConfigurationScannerViewModel>();
            builder.Services.AddTransient<NfcProgrammingViewModel>();
            builder.Services.AddTransient<AccountsViewModel>();
            builder.Services.AddTransient<AdvancedSettingsViewModel>();
            builder.Services.AddTransient<InterfaceSettingsViewModel>();
            builder.Services.AddTransient<SecuritySettingsViewModel>();
            builder.Services.AddTransient<CredentialsViewModel>();
            builder.Services.AddTransient<NotificationsViewModel>();
            builder.Services.AddTransient<BluetoothPermissionPrimerViewModel>();

            //Popups and popup ViewModels
            builder.Services.AddTransient<OfflinePasswordPopup>();
            builder.Services.AddTransient<LanguageSettingsPopup>();
            builder.Services.AddTransient<SharedAccountSelectionPopup>();
            builder.Services.AddTransient<OfflinePasswordViewModel>();
            builder.Services.AddTransient<LanguageSettingsViewModel>();
            builder.Services.AddTransient<SharedAccountSelectionPopupViewModel>();

            // The mapper is static, so this applies to every button. Hooking both Background and
            // CornerRadius reapplies the masking whenever either property is mapped, whichever
            // changes last. Appending again would run the action twice.
            Microsoft.Maui.Handlers.ButtonHandler.Mapper.AppendToMapping("Background", ClipButtonToCornerRadius);
            Microsoft.Maui.Handlers.ButtonHandler.Mapper.AppendToMapping("CornerRadius", ClipButtonToCornerRadius);

            Microsoft.Maui.Handlers.ToolbarHandler.Mapper.AppendToMapping("ToolbarItems",
                (IToolbarHandler h, IToolbar v) =>
                {
                });

            var app = builder.Build();

            // At process start the database is brought up to date before any page or service reads it,
            // and a failed move of it (ConfigureDatabase) is reported.
            var databaseLogger = app.Services.GetRequiredService<ILogger<MauiApp>>();
            if (DatabaseMoveError != null)
                databaseLogger.LogError(DatabaseMoveError, "The database could not be moved, it is opened at {Path}", DatabasePath);
            using (var dbContext = app.Services.GetRequiredService<IDbContextFactory<ApplicationContext>>().CreateDbContext())
                Task.Run(() => CyneZa.Infrastructure.Utils.DatabaseUtils.InitializeDatabaseAtProcessStartAsync(dbContext, databaseLogger)).GetAwaiter().GetResult();

            // Resolving starts it: the BLE unlock markers follow the workstation links from now on.
            app.Services.GetRequiredService<BleWorkstationUnlockMarkerCoordinator>();

            return app;
        }

        private static void ConfigureSettings(IServiceCollection services)
        {
            // Settings live in settings.json in the iOS data directory. Values from user defaults
            // are given as the legacy source, and the file is excluded from backup through the
            // given callback.
#if IOS
            var iosStore = new FileAppSettings(
                path: Path.Combine(CyneZa.Platforms.iOS.Storage.IosDataDirectory.Path, "settings.json"),
                legacy: new CyneZa.Platforms.iOS.Storage.UserDefaultsLegacySettings(),
                prepareDirectory: CyneZa.Platforms.iOS.Storage.IosDataDirectory.ExcludeFromBackup);
#else
            // Off the phone the settings file lies in the app data directory; no older build kept
            // settings here, so there is nothing to import.
            var iosStore = new FileAppSettings(
                path: Path.Combine(FileSystem.AppDataDirectory, "settings.json"),
                legacy: new NoLegacySettings());
#endif

            // Set the static store so AppSettings instances created without DI see this same store.
            AppSettings.Store = iosStore;

            // Register a single shared store so all DI consumers share the same instance.
            services.AddSingleton<IAppSettings>(iosStore);
        }

        /// <summary>
        /// Error reported while preparing the database in <see cref="ConfigureDatabase"/>.
        /// </summary>
        internal static Exception DatabaseMoveError { get; private set; }

        /// <summary>
        /// Resolved SQLite path for the current boot.
        /// </summary>
        internal static string DatabasePath { get; private set; }

        /// <summary>
        /// Preparing the database may report an error through moveError. The error is kept in
        /// DatabaseMoveError instead of thrown, so startup goes on with the returned path and the
        /// error can be reported later.
        /// </summary>
        private static void ConfigureDatabase(IServiceCollection services)
        {
#if IOS
            var dbPath = CyneZa.Platforms.iOS.Storage.IosDataDirectory.PrepareDatabase(
                "valvavan.db", out var moveError);
#else
            var dbPath = Path.Combine(FileSystem.AppDataDirectory, "valvavan.db");
            Exception moveError = null;
#endif
            DatabaseMoveError = moveError;
            DatabasePath = dbPath;

            // The context and the factory must use the same connection string. Otherwise code
            // going through the factory would open a different database from code taking the
            // context directly.
            services.AddDbContext<ApplicationContext>(options =>
                options.UseSqlite($"Data Source={dbPath}"), ServiceLifetime.Scoped, ServiceLifetime.Singleton);
            services.AddDbContextFactory<ApplicationContext>(options =>
                options.UseSqlite($"Data Source={dbPath}"));
        }
#if !IOS

        /// <summary>
        /// The legacy settings source off the phone: no earlier build kept settings here.
        /// </summary>
        private sealed class NoLegacySettings : ILegacySettingsSource
        {
            public IReadOnlyDictionary<string, string> ReadAppSettings() => new Dictionary<string, string>();

            public void RemoveAppSettings() { }
        }
#endif
    }
}
