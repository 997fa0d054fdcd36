using CyneZa;
using CyneZa.Communication;
using CyneZa.Interfaces.Modules;
using CyneZa.Interfaces.Services;
using CyneZa.Models;
using CyneZa.Models.Workstations;
using CyneZa.Modules;
using CyneZa.Modules.SSO.Services;
using CyneZa.Pages;
using CyneZa.Settings;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace Security.Tests.App
{
    public class LinkRoutingTests
    {
        private sealed class Settings : Dictionary<string, object>, IAppSettings
        {
            public bool TryOpen(out Exception error) { error = null; return true; }
            public T Get<T>(string key, T defaultValue) => TryGetValue(key, out var value) ? (T)value : defaultValue;
            public void Set<T>(string key, T value) => this[key] = value;
            public bool ContainsKey(string key) => base.ContainsKey(key);
            void IAppSettings.Remove(string key) => Remove(key);
        }

        private readonly Settings _settings = new();
        private readonly Fake<INavigationService> _navigation = Fake<INavigationService>.Create();
        private readonly Fake<IGenericOperationsFactory> _operations = Fake<IGenericOperationsFactory>.Create();
        private readonly Fake<IToastsManager> _toasts = Fake<IToastsManager>.Create();
        private readonly Fake<IWorkstationAccountsService> _workstations = Fake<IWorkstationAccountsService>.Create();
        private readonly Fake<ISSOAccountsService> _accounts = Fake<ISSOAccountsService>.Create();
        private readonly FlowsDirector _director;

        public LinkRoutingTests()
        {
            AppSettings.Store = _settings;
            _director = new FlowsDirector(_workstations.Object, Fake<IVscWsCredentialsService>.Create().Object,
                Fake<IValvavanSSOAccountService>.Create().Object, _accounts.Object, _toasts.Object,
                Fake<IPopUpsManager>.Create().Object, Fake<IPasswordBasedWsCredentialsService>.Create().Object,
                Fake<IWebApiClient>.Create().Object, Fake<IAuthenticatorFido2CredentialsService>.Create().Object,
                _navigation.Object, _operations.Object, null, NullLogger<FlowsDirector>.Instance);
        }

        [Fact]
        public async Task SignUpLinkReplacesTheRootWhileAScannedSignUpIsPushed()
        {
            _settings[Defines.IS_REGISTERED] = true;

            await _director.StartWorkflowFromLink("cyneza://open?action=signup&v=2&requestId=r1&url=https%3A%2F%2Fcloud.example%2Fapi");
            // An older code carries the account fields itself.
            await _director.StartWorkflow("action=signup&url=https://hes.example&userid=u1&sessionId=s1&vaultid=v1&secret=JBSW&username=bob%40corp.example");

            Assert.Equal(new[] { "CreateSSORegistrationModel", "CreateLegacySSORegistrationModel" }, _operations.Calls.Select(c => c.Name));
            Assert.Equal(new object[] { "https://cloud.example/api", "r1", false, true }, _operations.Calls[0].Args);
            Assert.Equal(new object[] { "https://hes.example", "u1", "s1", "v1", "JBSW", "bob@corp.example", false, false }, _operations.Calls[1].Args);
            Assert.Equal(new[] { ("SetRootPage", typeof(GenericOperationPage)), ("NavigateToPage", typeof(GenericOperationPage)) },
                _navigation.Calls.Select(c => (c.Name, c.Types.Single())));
        }

        [Fact]
        public async Task WorkstationLinksNeedARegisteredPhoneAndUnknownLinksOpenTheShell()
        {
            foreach (var action in new[] { "pla", "entrapla", "u", "ble-u", "la", "nfc-u" })
                await _director.StartWorkflowFromLink($"cyneza://open?action={action}&wid=w1&url=https%3A%2F%2Fcloud.example");
            Assert.Equal(6, _toasts.Calls.Count(c => c.Name == nameof(IToastsManager.ShowErrorToastAsync)));
            Assert.Empty(_navigation.Calls);

            // "nfc-u" is a link-only action; a scanned code with it or an unknown one does nothing.
            await _director.StartWorkflow("action=nfc-u&wid=w1");
            await _director.StartWorkflow("action=other");
            Assert.Empty(_navigation.Calls);
            await _director.StartWorkflowFromLink("cyneza://open?action=other");
            Assert.Equal(("SetRootPage", typeof(AppShell)), (_navigation.Calls.Single().Name, _navigation.Calls.Single().Types.Single()));
            Assert.Equal(6, _toasts.Calls.Count);
        }

        [Fact]
        public async Task EnrolLinkReadsEachKeyWholeAndAnEmptyDomainAsEmpty()
        {
            _settings[Defines.IS_REGISTERED] = true;
            _accounts.Returns[nameof(ISSOAccountsService.GetAllAccountsAsync)] =
                new List<CyneZa.Modules.SSO.Models.SSOAccountModel> { new() { ServerName = "cloud.example" } };

            await _director.StartWorkflowFromLink("cyneza://open?action=pla&wid=w1&username=bob&name=PC%201&domain=&token=t1&url=https%3A%2F%2Fcloud.example");

            var enrol = _operations.Calls.Single();
            Assert.Equal(new object[] { "w1", "PC 1", "t1", "bob", "" }, enrol.Args[1..6]);
        }

        [Fact]
        public async Task BleUnlockLinkOffersTheAccountsOfTheNamedWorkstation()
        {
            _settings[Defines.IS_REGISTERED] = true;
            WsBaseCredentialsModel first = new VscWsCredentialsModel { Id = "c1" }, second = new VscWsCredentialsModel { Id = "c2" };
            _workstations.Returns["GetAllWorkstationAccounts"] = new List<WorkstationAccountModel>
            {
                new() { WorkstationId = "w0", AssignedCredentials = { new VscWsCredentialsModel { Id = "c0" } } },
                new() { WorkstationId = "w1", AssignedCredentials = { first, second } },
            };
            _workstations.Returns["GetAllSharedCredentials"] = new List<WsBaseCredentialsModel>();

            await _director.StartWorkflowFromLink("cyneza://open?action=ble-u&wid=w1&name=PC%201&routingId=ab%2Bcd");

            var call = _navigation.Calls.Single();
            Assert.Equal(("SetRootPage", typeof(WorkstationUnlockAccountSelectionPage)), (call.Name, call.Types.Single()));
            var offered = Assert.IsType<List<PCUnlockParams>>(call.Args[0]);
            Assert.Equal(new[] { first, second }, offered.Select(p => p.WsCredentials));
            Assert.All(offered, p => Assert.Equal(("w1", "PC 1", "ab+cd", true),
                (p.UnlockingWorkstationId, p.UnlockingDesktopName, p.RoutingId, p.IsOnlyBleUnlock)));
        }
    }
}
