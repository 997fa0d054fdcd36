/*
 * Hosts the MAUI app as its Android launcher activity. On creation it closes itself on a device
 * that RootUtil reports as rooted. Otherwise it paints the window gradient, gives itself to the
 * fingerprint plugin, and stores any VIEW or NDEF launch link through AppLinkingUtil. Later
 * intents reach OnNewIntent, which filters them by action, data and prefix before storing them the
 * same way. Tags from those intents complete the pending NfcTag source and are copied to
 * NfcService.DetectedTag. OnResume queues the App's pending relaunch routing, and OnDestroy runs
 * the registered teardown only when the activity is finishing.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Nfc;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.Core.View;
using CyneZa.Modules.AppStartup;
using CyneZa.Platforms.Android.Services;
using CyneZa.Platforms.Android.Utils;
using CyneZa.Utils;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Platform;
using Plugin.Fingerprint;
using System;
using System.Threading.Tasks;

namespace CyneZa
{
    [Activity(
        Theme = "@style/Maui.SplashTheme",
        MainLauncher = true,
        LaunchMode = LaunchMode.SingleInstance,
        ScreenOrientation = ScreenOrientation.Portrait)]
    [IntentFilter(
        new[] { Android.Content.Intent.ActionView },
        Categories = new[]
        {
            Android.Content.Intent.CategoryDefault,
            Android.Content.Intent.CategoryBrowsable
        },
        DataScheme = "valvavan",
        DataHost = "authenticator",
        DataPathPrefix = "/")]
    [IntentFilter(
        new[]
        {
            Android.Content.Intent.ActionView,
            NfcAdapter.ActionNdefDiscovered
        },
        Categories = new[]
        {
            Android.Content.Intent.CategoryDefault,
            Android.Content.Intent.CategoryBrowsable
        },
        DataScheme = "https",
        DataHost = "applink.example",
        DataPathPrefix = "/",
        AutoVerify = true)]
    [MetaData("android.nfc.action.TECH_DISCOVERED", Resource = "@xml/nfc_tech_filter")]
    public class MainActivity : MauiAppCompatActivity
    {
        // Overwritten by every constructor call and not cleared in OnDestroy, so it refers to the
        // most recently constructed activity, which may already be destroyed.
        internal static MainActivity Instance;
        public static int TabHeight;
        // Set by code waiting for an NFC tag and completed in OnNewIntent; null means nothing is
        // waiting.
        public TaskCompletionSource<Tag> NfcTag { get; set; }

        /// <summary>
        /// Unique per-instance identifier, used in diagnostic logs so that each Activity
        /// instance can be followed on its own.
        /// </summary>
        internal int InstanceId { get; }

        public MainActivity()
        {
            InstanceId = LifecycleDiagnostics.NextActivityId();

            LifecycleDiagnostics.Log($"MainActivity#{InstanceId} constructed (instances so far in this process: {LifecycleDiagnostics.ActivityCount})");

            // Assigned before OnCreate runs, so other code can reach the activity even while it is
            // still being created.
            Instance = this;

            // Tab height needs Resources, which can only be read once a context is attached, so
            // the measurement waits for this event.
            base.ContextAvailable += MainActivity_ContextAvailable;
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // Forcing light mode before base.OnCreate makes the theme applied by the base call use
            // it.
            AppCompatDelegate.DefaultNightMode = AppCompatDelegate.ModeNightNo;
            base.OnCreate(savedInstanceState);

            // On a rooted device the toast is shown and FinishAffinity closes this activity and
            // those below it in its task; none of the setup or link handling below runs.
            if (!RootUtil.IsDeviceRooted())
            {
                Window.SetBackgroundDrawable(new Android.Graphics.Drawables.GradientDrawable(
                        Android.Graphics.Drawables.GradientDrawable.Orientation.TopBottom,
                        new int[]
                        {
                            Android.Graphics.Color.ParseColor("#0E3059"),
                            Android.Graphics.Color.ParseColor("#081C33")
                        }));

                // The resolver returns this instance, so fingerprint prompts attach to this
                // activity.
                CrossFingerprint.SetCurrentActivityResolver(() => this);

                Intent launchIntent = Intent;
                string launchAction = launchIntent.Action;
                string launchData = launchIntent.DataString;
                LifecycleDiagnostics.Log(
                    $"MainActivity#{InstanceId} OnCreate: restored={savedInstanceState != null}, isTaskRoot={IsTaskRoot}, " +
                    $"action={launchAction ?? "none"}, data={(string.IsNullOrWhiteSpace(launchData) ? "none" : launchData)}");

                // Only VIEW or NDEF_DISCOVERED launches with non-blank data are stored. Unlike
                // OnNewIntent, no host prefix is checked here.
                if ((launchAction == Intent.ActionView || launchAction == NfcAdapter.ActionNdefDiscovered)
                    && !string.IsNullOrWhiteSpace(launchData))
                {
                    LifecycleDiagnostics.Log($"MainActivity#{InstanceId} OnCreate: stored launch link for startup routing");
                    AppLinkingUtil.SetLinking(launchData);
                }
            }
            else
            {
                Toast.MakeText(ApplicationContext, "Not supported on Rooted Devices", ToastLength.Long).Show();
                FinishAffinity();
            }
        }

        protected override void OnResume()
        {
            base.OnResume();

            LifecycleDiagnostics.Log($"MainActivity#{InstanceId} OnResume: pendingAppLink={AppLinkingUtil.IsAppLinkRequested()}");

            if (Microsoft.Maui.Controls.Application.Current is App app)
            {
                // The call is queued rather than awaited, so OnResume returns at once and any
                // routing happens after it.
                MainThread.BeginInvokeOnMainThread(() => app.RunPendingRelaunchRoutingAsync());
            }
        }

        protected override void OnPause()
        {
            LifecycleDiagnostics.Log($"MainActivity#{InstanceId} OnPause");
            base.OnPause();
        }

        private void MainActivity_ContextAvailable(object sender, AndroidX.Activity.ContextAware.ContextAvailableEventArgs e)
        {
            SetTabHeight();
        }



        private void SetTabHeight()
        {
            // GetIdentifier returns 0 when the dimen does not exist, in which case TabHeight keeps
            // its previous value, 0 at first.
            var id = Resources.GetIdentifier("design_bottom_navigation_height", "dimen", PackageName);
            if (id > 0)
            {
                // Converts pixels to density-independent units with truncation; for example, 168
                // px at density 3.0 gives 56, and 170 px at 3.0 also gives 56.
                var height = (int)(Resources.GetDimensionPixelSize(id) / DeviceDisplay.MainDisplayInfo.Density);
                TabHeight = height;
            }
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);

            string linkData = intent.DataString;

            LifecycleDiagnostics.Log(
                $"MainActivity#{InstanceId} OnNewIntent: action={intent.Action ?? "none"}, " +
                $"data={(string.IsNullOrWhiteSpace(linkData) ? "none" : linkData)}, " +
                $"hasNfcTag={intent.HasExtra(NfcAdapter.ExtraTag)}");

            // Intents other than VIEW or NDEF_DISCOVERED return here, before both the link storing
            // and the tag handling below.
            if (intent.Action != Intent.ActionView && intent.Action != NfcAdapter.ActionNdefDiscovered)
            {
                LifecycleDiagnostics.Log($"MainActivity#{InstanceId} OnNewIntent: ignored, action is neither VIEW nor NDEF_DISCOVERED");
                return;
            }
            if (string.IsNullOrWhiteSpace(linkData))
            {
                LifecycleDiagnostics.Log($"MainActivity#{InstanceId} OnNewIntent: ignored, intent carries no data URI");
                return;
            }

            // Checked as string prefixes; the custom scheme needs "/?" right after the host, and
            // the https host needs "/" right after it, so the host must match in full.
            if (linkData.StartsWith("valvavan://authenticator/?") || linkData.StartsWith("https://applink.example/"))
            {
                LifecycleDiagnostics.Log($"MainActivity#{InstanceId} OnNewIntent: stored link for handling");
                AppLinkingUtil.SetLinking(linkData);
            }
            else
            {
                LifecycleDiagnostics.Log($"MainActivity#{InstanceId} OnNewIntent: data URI matches no known app host, ignored");
            }

            // This check does not depend on the prefix check above, so a tag is still delivered
            // when its link was ignored for an unknown host.
            if (NfcAdapter.ActionTagDiscovered.Equals(intent.Action) ||
                NfcAdapter.ActionTechDiscovered.Equals(intent.Action) ||
                NfcAdapter.ActionNdefDiscovered.Equals(intent.Action))
            {
                if (intent.GetParcelableExtra(NfcAdapter.ExtraTag) is Tag tagFromBuild)
                {
                    // TrySetResult leaves an already completed source unchanged, so only the first
                    // tag completes a waiter; DetectedTag is still overwritten every time.
                    NfcTag?.TrySetResult(tagFromBuild);
                    NfcService.DetectedTag = tagFromBuild;
                }
            }
        }

        /// <summary>
        /// Erases the sensitive device state when the app is closed for good. Failures are logged
        /// and never stop the activity from being destroyed.
        /// </summary>
        protected override void OnDestroy()
        {
            LifecycleDiagnostics.Log($"MainActivity#{InstanceId} OnDestroy: finishing={IsFinishing}, changingConfigurations={IsChangingConfigurations}, " +
                $"isCurrentInstance={ReferenceEquals(Instance, this)}");

            // Teardown runs only when the activity is finishing, so a destruction for recreation
            // keeps the sensitive state.
            if (IsFinishing)
            {
                try
                {
                    // Null-conditional access covers a missing platform application or service
                    // provider; both the missing-service and the exception paths only log, and
                    // base.OnDestroy still runs.
                    var teardown = IPlatformApplication.Current?.Services?.GetService<IAppClosedTeardown>();
                    if (teardown != null)
                    {
                        teardown.Run();
                    }
                    else
                    {
                        Android.Util.Log.Warn(nameof(CyneZa), "App closed teardown unavailable, sensitive state was not erased");
                    }
                }
                catch (Exception ex)
                {
                    Android.Util.Log.Error(nameof(CyneZa), $"App closed teardown failed: {ex}");
                }
            }

            base.OnDestroy();
        }
    }
}
