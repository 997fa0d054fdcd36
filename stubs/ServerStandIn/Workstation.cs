// Stands in for a workstation behind the server: a peer on the cloud hub (by its connection id) and
// on the legacy hub (by its workstation id) that answers the shared messages a real workstation
// would, keeping what it was given (its accounts' passwords, the enrolment tokens it issued, the
// virtual smart cards it provisioned) so that a later unlock is checked against it.
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.SignalR;

namespace ServerStandIn;

/// <summary>A phone's connection the workstation answers: on the cloud hub or on the legacy hub.</summary>
sealed record Peer(bool Cloud, string ConnectionId, string Who);

/// <summary>A virtual smart card the workstation provisioned for a phone.</summary>
sealed class Vsc
{
    public string Name = "", Pin = "", User = "", Domain = "", MobileDeviceId = "", Kind = "";
    public char OfflineId;               // tells the card's offline password apart on the phone
    public byte[]? HotpSecret;
    public Peer? Peer;
}

sealed class Workstation(IHubContext<MobileHub> cloudHub, IHubContext<LegacyHub> legacyHub)
{
    public readonly string Id = Guid.NewGuid().ToString();   // a workstation id is a Guid, in the form the app compares (Guid.ToString())
    public readonly string ConnectionId = "ws-" + State.NewId();
    public string Name = "WORKSTATION-1", Domain = "", FullDomain = "", TenantId = Guid.NewGuid().ToString();
    public bool Approved = true;
    public bool Locked = true;

    /// <summary>Full type names of the shared messages it sends, as ServerMessenger reads DataType.</summary>
    static readonly Dictionary<string, string> Namespaces = new()
    {
        ["UnlockResultSharedMessage"] = "Valvavan.SharedMessages.Logon",
        ["LockResultSharedMessage"] = "Valvavan.SharedMessages.Logon",
        ["CreateCertificateForEntraIdSharedMessage"] = "Valvavan.SharedMessages.VscProvisioning.EntraId",
    };
    static string FullName(string type) => Namespaces.GetValueOrDefault(type, "Valvavan.SharedMessages.VscProvisioning") + "." + type;

    readonly object _lock = new();
    readonly Dictionary<string, string> _accounts = new(StringComparer.OrdinalIgnoreCase);    // user → password
    readonly Dictionary<string, (string Kind, string User)> _enrolments = new();               // token → what it enrols
    readonly HashSet<string> _routingIds = new();
    readonly List<Vsc> _vscs = new();
    readonly Dictionary<string, Vsc> _pendingVsc = new();                                        // by phone connection
    readonly Dictionary<string, (Vsc Vsc, RSA Key, string? RenewRequestId)> _pendingCsr = new(); // by phone connection
    readonly List<(string Who, string VscName)> _disabledUntold = new();                        // legacy phones not connected then

    public string NewEnrolment(string kind, string user)
    {
        var token = State.NewId();
        lock (_lock) _enrolments[token] = (kind, user);
        return token;
    }

    public string NewRoutingId()
    {
        var id = Convert.ToBase64String(RandomNumberGenerator.GetBytes(12)).Replace('+', '-').Replace('/', '_');
        lock (_lock) _routingIds.Add(id);
        return id;
    }

    /// <summary>A Windows account of the workstation; a password unlock is checked against it.</summary>
    public void SetAccount(string user, string password)
    {
        lock (_lock) _accounts[user] = password;
    }

    public void List()
    {
        Console.WriteLine($"workstation {Id} '{Name}' domain '{Domain}' connection {ConnectionId} {(Locked ? "locked" : "unlocked")}");
        lock (_lock)
        {
            foreach (var user in _accounts.Keys) Console.WriteLine($"  account {user}");
            foreach (var v in _vscs) Console.WriteLine($"  vsc {v.Name} ({v.Kind}) user={v.User} domain={v.Domain} phone={v.MobileDeviceId} offline-data={v.HotpSecret != null}");
        }
    }

    /// <summary>The operator disables a card at the workstation; its phone is told.</summary>
    public async Task DisableByUserAsync(string vscName)
    {
        Vsc? vsc;
        lock (_lock)
        {
            vsc = _vscs.FirstOrDefault(v => v.Name == vscName);
            if (vsc != null) _vscs.Remove(vsc);
        }
        if (vsc == null) { Console.WriteLine("no such virtual smart card " + vscName); return; }
        Console.WriteLine($"[workstation] {vsc.Name} disabled by the user");
        if (vsc.Peer == null) return;
        // A phone connects to the legacy server only while it runs an operation: it is told on its next one.
        if (!vsc.Peer.Cloud && !LegacyHub.Vaults.ContainsKey(vsc.Peer.ConnectionId))
        {
            lock (_lock) _disabledUntold.Add((vsc.Peer.Who, vsc.Name));
            Console.WriteLine($"[workstation] {vsc.Peer.Who} is told when its phone next reaches the workstation");
            return;
        }
        await SendAsync(vsc.Peer, "VscAuthDisabledByUserSharedMessage", new JsonObject { ["VscName"] = vsc.Name });
    }

    static string? S(JsonObject m, string name) =>
        m[name] is JsonValue v && v.TryGetValue<string>(out var s) ? s : m[name]?.ToJsonString();

    static bool B(JsonObject m, string name) => m[name] is JsonValue v && v.TryGetValue<bool>(out var b) && b;

    /// <summary>Sends a shared message to the phone, in the shape its messenger reads.</summary>
    async Task SendAsync(Peer peer, string type, JsonObject body)
    {
        if (peer.Cloud)
        {
            var props = new JsonObject { ["SenderId"] = ConnectionId };
            foreach (var (k, v) in body) props[k] = v?.DeepClone();
            var dto = new JsonObject { ["senderId"] = ConnectionId, ["serializedData"] = props.ToJsonString(), ["dataType"] = FullName(type) };
            await cloudHub.Clients.Client(peer.ConnectionId).SendAsync("ReceiveMessage", dto);
        }
        else
        {
            // HesMessenger reads Newtonsoft JSON whose "$type" (first) is the bare class name.
            var props = new JsonObject { ["$type"] = type, ["SenderId"] = Id };
            foreach (var (k, v) in body) props[k] = v?.DeepClone();
            await legacyHub.Clients.Client(peer.ConnectionId).SendAsync("ReceiveMessage", props.ToJsonString());
        }
        Console.WriteLine($"[workstation] → {peer.Who}: {type} {body.ToJsonString()}");
    }

    /// <summary>A shared message a phone sent to this workstation (type: the bare class name).</summary>
    public async Task ReceiveAsync(Peer peer, string type, JsonObject m)
    {
        Console.WriteLine($"[workstation] ← {peer.Who}: {type}");
        if (!peer.Cloud)
        {
            List<string> untold;
            lock (_lock)
            {
                untold = _disabledUntold.Where(d => d.Who == peer.Who).Select(d => d.VscName).ToList();
                _disabledUntold.RemoveAll(d => d.Who == peer.Who);
            }
            foreach (var name in untold)
                await SendAsync(peer, "VscAuthDisabledByUserSharedMessage", new JsonObject { ["VscName"] = name });
        }
        try
        {
            switch (type)
            {
                case "ProvisionVscAuthSharedMessage":
                case "ProvisionEntraIdVscAuthSharedMessage":
                    await ProvisionAsync(peer, type == "ProvisionEntraIdVscAuthSharedMessage", m);
                    break;
                case "CreateCertificateForEntraIdSharedMessageReply":
                    await CertificateReplyAsync(peer, m);
                    break;
                case "SaveVscCredentialsReplySharedMessage":
                    SaveReply(peer, m);
                    break;
                case "RenewVscAuthSharedMessage":
                case "RenewEntraIdVscAuthSharedMessage":
                    await RenewAsync(peer, type == "RenewEntraIdVscAuthSharedMessage", m);
                    break;
                case "UnlockWithPasswordSharedMessage":
                    await UnlockWithPasswordAsync(peer, m);
                    break;
                case "UnlockWithVscSharedMessage":
                    await UnlockWithVscAsync(peer, m);
                    break;
                case "LockSessionSharedMessage":
                    Locked = true;
                    Console.WriteLine("[workstation] session locked");
                    await SendAsync(peer, "LockResultSharedMessage", new JsonObject { ["LockRequestId"] = S(m, "LockRequestId") });
                    break;
                case "UpdateOfflineAuthDataSharedMessage":
                    await UpdateOfflineDataAsync(peer, m);
                    break;
                case "DisableVscAuthSharedMessage":
                    await DisableAsync(peer, m);
                    break;
                default:
                    Console.WriteLine($"[workstation] {type} is not a message a workstation answers");
                    break;
            }
        }
        catch (Exception ex) when (ex is CryptographicException or FormatException or JsonException or InvalidOperationException)
        {
            Console.WriteLine($"[workstation] {type} failed: {ex.Message}");
        }
    }

    async Task ProvisionAsync(Peer peer, bool entraId, JsonObject m)
    {
        var token = S(m, "Token") ?? "";
        var user = S(m, "UserName") ?? "";
        (string Kind, string User) enrolment;
        lock (_lock)
            if (!_enrolments.Remove(token, out enrolment)) enrolment = default;
        if (enrolment.Kind != (entraId ? "entrapla" : "pla") || !string.Equals(enrolment.User, user, StringComparison.OrdinalIgnoreCase))
        {
            Console.WriteLine($"[workstation] enrolment of '{user}' refused: the token was not issued for it");
            await SendAsync(peer, "VscAuthProvisioningFailedSharedMessage", new JsonObject());
            return;
        }
        var vsc = new Vsc
        {
            Name = "VSC-" + Convert.ToHexString(RandomNumberGenerator.GetBytes(4)),
            OfflineId = NextOfflineId(),
            Pin = RandomNumberGenerator.GetInt32(10_000_000, 100_000_000).ToString(),
            User = user,
            Domain = S(m, "Domain") ?? "",
            MobileDeviceId = S(m, "MobileDeviceId") ?? "",
            Kind = enrolment.Kind,
            Peer = peer,
        };
        await SendAsync(peer, "ProvisioningInProgressSharedMessage", new JsonObject());
        if (entraId)
            await RequestCertificateAsync(peer, vsc, null);
        else
            await OfferCredentialsAsync(peer, vsc);
    }

    /// <summary>Entra ID: the card's key is certified by the server, through the phone.</summary>
    async Task RequestCertificateAsync(Peer peer, Vsc vsc, string? renewRequestId)
    {
        var key = RSA.Create(2048);
        var csr = new CertificateRequest($"CN={vsc.User}", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
            .CreateSigningRequestPem();
        lock (_lock) _pendingCsr[peer.ConnectionId] = (vsc, key, renewRequestId);
        await SendAsync(peer, "CreateCertificateForEntraIdSharedMessage", new JsonObject { ["TenantId"] = TenantId, ["CSR"] = csr });
    }

    async Task CertificateReplyAsync(Peer peer, JsonObject m)
    {
        (Vsc Vsc, RSA Key, string? RenewRequestId) pending;
        lock (_lock)
            if (!_pendingCsr.Remove(peer.ConnectionId, out pending)) return;
        using var certificate = X509Certificate2.CreateFromPem(S(m, "SignedCertificate") ?? "");
        using var ca = X509Certificate2.CreateFromPem(S(m, "CaPublicCertificate") ?? "");
        using var chain = new X509Chain();
        chain.ChainPolicy.TrustMode = X509ChainTrustMode.CustomRootTrust;
        chain.ChainPolicy.CustomTrustStore.Add(ca);
        chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
        using var certKey = certificate.GetRSAPublicKey();
        bool ok = chain.Build(certificate)
                  && certKey != null && certKey.ExportSubjectPublicKeyInfo().AsSpan().SequenceEqual(pending.Key.ExportSubjectPublicKeyInfo());
        pending.Key.Dispose();
        Console.WriteLine($"[workstation] certificate {certificate.Subject} {(ok ? "installed" : "refused")}");
        if (pending.RenewRequestId != null)
            await SendAsync(peer, "RenewVscAuthReplySharedMessage", new JsonObject { ["RenewRequestId"] = pending.RenewRequestId, ["Renewed"] = ok });
        else if (ok)
            await OfferCredentialsAsync(peer, pending.Vsc);
        else
            await SendAsync(peer, "VscAuthProvisioningFailedSharedMessage", new JsonObject());
    }

    async Task OfferCredentialsAsync(Peer peer, Vsc vsc)
    {
        lock (_lock) _pendingVsc[peer.ConnectionId] = vsc;
        await SendAsync(peer, "SaveVscAuthCredentialsSharedMessage", new JsonObject
        {
            ["VscName"] = vsc.Name, ["Pin"] = vsc.Pin, ["OfflineId"] = vsc.OfflineId.ToString(),
        });
    }

    void SaveReply(Peer peer, JsonObject m)
    {
        Vsc? vsc;
        lock (_lock)
        {
            if (!_pendingVsc.Remove(peer.ConnectionId, out vsc)) return;
            if (B(m, "Success")) _vscs.Add(vsc);
        }
        Console.WriteLine($"[workstation] {vsc.Name} for {vsc.User} {(B(m, "Success") ? "provisioned" : "dropped: the phone could not keep it")}");
    }

    char NextOfflineId()
    {
        lock (_lock) return Enumerable.Range('A', 26).Select(c => (char)c).FirstOrDefault(c => _vscs.All(v => v.OfflineId != c), 'A');
    }

    async Task RenewAsync(Peer peer, bool entraId, JsonObject m)
    {
        var renewRequestId = S(m, "RenewRequestId") ?? "";
        Vsc? vsc;
        // The Entra ID message carries the card's name as OfflineId and its PIN as CachedPassword.
        var name = entraId ? S(m, "OfflineId") : S(m, "VscName");
        var pin = entraId ? S(m, "CachedPassword") : S(m, "VscPin");
        lock (_lock) vsc = _vscs.FirstOrDefault(v => v.Name == name && v.Pin == pin);
        await SendAsync(peer, "RenewInProgressSharedMessage", new JsonObject());
        if (vsc == null)
        {
            Console.WriteLine("[workstation] renewal refused: no card with that name and PIN");
            await SendAsync(peer, "RenewVscAuthReplySharedMessage", new JsonObject { ["RenewRequestId"] = renewRequestId, ["Renewed"] = false });
            return;
        }
        vsc.Peer = peer;
        if (entraId)
            await RequestCertificateAsync(peer, vsc, renewRequestId);
        else
            await SendAsync(peer, "RenewVscAuthReplySharedMessage", new JsonObject { ["RenewRequestId"] = renewRequestId, ["Renewed"] = true });
    }

    /// <summary>A routing id from an unlock QR is good once; messages without one come from a known phone.</summary>
    bool TakeRoutingId(JsonObject m)
    {
        var routingId = S(m, "RoutingId");
        if (string.IsNullOrEmpty(routingId)) return true;
        lock (_lock) return _routingIds.Remove(routingId);
    }

    async Task UnlockWithPasswordAsync(Peer peer, JsonObject m)
    {
        var user = S(m, "UserName") ?? "";
        bool ok;
        lock (_lock) ok = _accounts.TryGetValue(user, out var password) && password == S(m, "Password");
        ok = TakeRoutingId(m) && ok;
        Unlocked(ok, user);
        await SendAsync(peer, "UnlockResultSharedMessage", new JsonObject { ["UnlockRequestId"] = S(m, "UnlockRequestId"), ["Success"] = ok });
    }

    async Task UnlockWithVscAsync(Peer peer, JsonObject m)
    {
        var user = S(m, "UserName") ?? "";
        var pin = S(m, "VscPin");
        var device = S(m, "MobileDeviceId");
        bool ok;
        lock (_lock)
            ok = _vscs.Any(v => string.Equals(v.User, user, StringComparison.OrdinalIgnoreCase)
                                && string.Equals(v.Domain, S(m, "Domain") ?? "", StringComparison.OrdinalIgnoreCase)
                                && v.Pin == pin && (string.IsNullOrEmpty(device) || v.MobileDeviceId == device));
        ok = TakeRoutingId(m) && ok;
        Unlocked(ok, user);
        await SendAsync(peer, "UnlockResultSharedMessage", new JsonObject { ["UnlockRequestId"] = S(m, "UnlockRequestId"), ["Success"] = ok });
    }

    void Unlocked(bool ok, string user)
    {
        if (ok) Locked = false;
        Console.WriteLine(ok ? $"[workstation] unlocked for {user}" : $"[workstation] unlock of {user} refused");
    }

    async Task UpdateOfflineDataAsync(Peer peer, JsonObject m)
    {
        Vsc? vsc;
        lock (_lock)
            vsc = _vscs.FirstOrDefault(v => v.OfflineId.ToString() == S(m, "OfflineId") && v.Pin == S(m, "VscPin")
                                            && string.Equals(v.User, S(m, "UserName"), StringComparison.OrdinalIgnoreCase));
        var secret = S(m, "HotpSecret");
        bool ok = vsc != null && !string.IsNullOrEmpty(secret);
        if (ok) vsc!.HotpSecret = Convert.FromBase64String(secret!);
        Console.WriteLine($"[workstation] offline data {(ok ? "kept for " + vsc!.Name : "refused")}");
        await SendAsync(peer, "UpdateOfflineAuthDataReplySharedMessage", new JsonObject { ["UpdateRequestId"] = S(m, "UpdateRequestId"), ["Success"] = ok });
    }

    async Task DisableAsync(Peer peer, JsonObject m)
    {
        var name = S(m, "VscName") ?? "";
        var device = S(m, "MobileDeviceId");
        int removed;
        lock (_lock) removed = _vscs.RemoveAll(v => v.Name == name && (string.IsNullOrEmpty(device) || v.MobileDeviceId == device));
        Console.WriteLine($"[workstation] {name} {(removed > 0 ? "disabled" : "was not provisioned")}");
        await SendAsync(peer, "DisableVscAuthReplySharedMessage", new JsonObject { ["VscName"] = name });
    }
}
