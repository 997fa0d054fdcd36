using BarcodeScanning;
using CyneZa.Interfaces.Modules;
using CyneZa.Interfaces.Services;
using CyneZa.Models;
using CyneZa.ViewModels.ScannerViewModels;
using Microsoft.Extensions.Logging.Abstractions;
using OtpNet;
using Xunit;

namespace Security.Tests.App
{
    public class OtpQrScanTests
    {
        // Scans one code on a fresh scanner page and waits until it is saved or refused.
        private static async Task<OtpParameters> ScanAsync(string text)
        {
            var entries = Fake<IOtpEntriesService>.Create();
            var toasts = Fake<IToastsManager>.Create();
            var scanner = new OtpScannerViewModel(entries.Object, toasts.Object, Fake<INavigationService>.Create().Object,
                Fake<IDiagnosticService>.Create().Object, NullLogger<OtpScannerViewModel>.Instance);

            scanner.ScanResultCommand.Execute(new HashSet<BarcodeResult> { new() { DisplayValue = text } });

            for (var waited = 0; waited < 5000; waited += 10)
            {
                lock (entries.Calls)
                    if (entries.Calls.FirstOrDefault(c => c.Name == nameof(IOtpEntriesService.Create)) is { Args: [OtpParameters saved] })
                        return saved;
                lock (toasts.Calls)
                    if (toasts.Calls.Any(c => c.Name == nameof(IToastsManager.ShowErrorToast)))
                        return null;
                await Task.Delay(10);
            }
            throw new TimeoutException(text);
        }

        [Fact]
        public async Task OtpauthCodeIsSavedWithTheParametersItNamesAndDefaultsForTheRest()
        {
            var named = await ScanAsync("otpauth://totp/GitHub:john%40x.com?secret=JBSWY3DPEHPK3PXP&issuer=ACME%20Corp&algorithm=sha256&digits=8&period=60");
            Assert.Equal(("JBSWY3DPEHPK3PXP", "ACME Corp", "john@x.com", OtpHashMode.Sha256, (byte)8, 60),
                (named.Secret, named.Issuer, named.AccountName, named.HashAlgorithm, named.Digits, named.Period));

            // Without an issuer parameter the label's prefix is the issuer.
            var labelled = await ScanAsync("OTPAUTH://totp/Example:alice?secret=JBSWY3DPEHPK3PXP");
            Assert.Equal(("Example", "alice", OtpHashMode.Sha1, (byte)6, 30),
                (labelled.Issuer, labelled.AccountName, labelled.HashAlgorithm, labelled.Digits, labelled.Period));
            var bare = await ScanAsync("otpauth://totp/alice?secret=JBSWY3DPEHPK3PXP");
            Assert.Equal(("", "alice"), (bare.Issuer, bare.AccountName));
        }

        [Fact]
        public async Task CounterBasedOrSecretlessCodesAreRefused()
        {
            Assert.Null(await ScanAsync("otpauth://hotp/Example:alice?secret=JBSWY3DPEHPK3PXP&counter=1"));
            Assert.Null(await ScanAsync("otpauth://totp/Example:alice?issuer=Example"));
            Assert.Null(await ScanAsync("otpauth://totp/Example:alice?issuer=Example&secret="));
        }
    }
}
