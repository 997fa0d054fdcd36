// Stands in for the app's server: the cloud SignalR hub "mobileHub" that SignalRClientConnection
// talks to (relaying TransferDataObject messages between connections, passwordless logon settings,
// Entra ID CSR signing), the legacy hub HesMobileConnection talks to, and the certificates the
// stand-in server uses.
using System.Collections.Concurrent;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.SignalR;
using Valvavan.SDK.Communication;
using Valvavan.SDK.Communication.HES.DTO;
using Valvavan.SDK.Communication.HES.DTO.MobileClient;

namespace ServerStandIn;

class MobileHub(State state, Workstation workstation, Certificates certificates) : Hub
{
    /// <summary>Connected phones: connection id → credential id.</summary>
    public static readonly ConcurrentDictionary<string, string> Phones = new();

    static object Ok(object? data = null) => new { succeeded = true, data };
    static object Fail(string code, string message) => new { succeeded = false, errorCode = code, errorMessage = message };

    public override Task OnConnectedAsync()
    {
        var cred = (PhoneCredential)Context.GetHttpContext()!.Items["credential"]!;
        Phones[Context.ConnectionId] = cred.Id;
        Console.WriteLine($"[server] mobileHub: {cred.UserName} connected as {Context.ConnectionId}");
        return Task.CompletedTask;
    }

    public override Task OnDisconnectedAsync(Exception? exception)
    {
        Phones.TryRemove(Context.ConnectionId, out _);
        return Task.CompletedTask;
    }

    /// <summary>Relays a TransferDataObject to the recipient connection (a phone or the stand-in workstation).</summary>
    public async Task<object> SendMessage(string recipientId, JsonElement dto)
    {
        if (recipientId == workstation.ConnectionId)
        {
            if (!workstation.Approved) return Fail("workstation_not_approved", "workstation not approved");
            var dataType = Prop(dto, "dataType") ?? "";
            var data = JsonNode.Parse(Prop(dto, "serializedData") ?? "null") as JsonObject;
            if (data == null) return Fail("request_invalid", "no message data");
            var user = state.Credentials.GetValueOrDefault(Phones.GetValueOrDefault(Context.ConnectionId) ?? "")?.UserName;
            _ = workstation.ReceiveAsync(new Peer(true, Context.ConnectionId, user ?? Context.ConnectionId),
                                         dataType[(dataType.LastIndexOf('.') + 1)..], data);
            return Ok();
        }
        if (!Phones.ContainsKey(recipientId))
            return Fail("workstation_not_found", "recipient is not connected");
        await Clients.Client(recipientId).SendAsync("ReceiveMessage", dto);
        return Ok();
    }

    public object GetWorkstationPasswordlessLogonSettings(string fullDomain) =>
        state.LogonSettings.TryGetValue(fullDomain ?? "", out var s)
            ? Ok(new { cspName = s[0], certificateConfig = s[1], certificateTemplateId = s[2] })
            : Fail("request_invalid", $"no passwordless logon settings for '{fullDomain}'");

    public object SignEntraIdWorkstationCSR(JsonElement request) =>
        certificates.SignForPhone(Prop(request, "csrPem"), Prop(request, "tenantId")) is { } signed
            ? Ok(new { signedCertificate = signed.Certificate, caPublicCertificate = signed.Ca })
            : Fail("request_invalid", "the CSR was not signed");

    internal static string? Prop(JsonElement e, string name)
    {
        if (e.ValueKind != JsonValueKind.Object) return null;
        foreach (var p in e.EnumerateObject())
            if (string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase))
                return p.Value.ValueKind == JsonValueKind.String ? p.Value.GetString() : null;
        return null;
    }
}

/// <summary>
/// The legacy (HES) server's hub that HesMobileConnection talks to: messages are JSON strings
/// (Newtonsoft, "$type" = bare class name) relayed by workstation id; answers are HesResponse.
/// </summary>
class LegacyHub(State state, Workstation workstation, Certificates certificates) : Hub
{
    /// <summary>Connected phones: connection id → software vault id.</summary>
    public static readonly ConcurrentDictionary<string, string> Vaults = new();

    static HesResponse Ok() => new() { Code = ValvavanErrorCode.Ok };
    static HesResponse Fail(ValvavanErrorCode code, string message) => new() { Code = code, Message = message };

    LegacyRegistration Registration => (LegacyRegistration)Context.GetHttpContext()!.Items["registration"]!;

    public override Task OnConnectedAsync()
    {
        Vaults[Context.ConnectionId] = Registration.VaultId;
        Console.WriteLine($"[server] legacy hub: vault {Registration.VaultId} of {Registration.UserName} connected as {Context.ConnectionId}");
        return Task.CompletedTask;
    }

    public override Task OnDisconnectedAsync(Exception? exception)
    {
        Vaults.TryRemove(Context.ConnectionId, out _);
        return Task.CompletedTask;
    }

    public async Task<HesResponse> SendMessage(string recipientId, string message)
    {
        if (recipientId == workstation.Id)
        {
            if (!workstation.Approved) return Fail(ValvavanErrorCode.ProcessingError, "workstation not approved");
            if (JsonNode.Parse(message) is not JsonObject data) return Fail(ValvavanErrorCode.ProcessingError, "no message data");
            var type = (string?)data["$type"] ?? "";
            _ = workstation.ReceiveAsync(new Peer(false, Context.ConnectionId, Registration.UserName),
                                         type.Split(',')[0].Split('.')[^1], data);
            return Ok();
        }
        var connection = Vaults.FirstOrDefault(v => v.Value == recipientId || v.Key == recipientId).Key;
        if (connection == null) return Fail(ValvavanErrorCode.ProcessingError, "recipient is not connected");
        await Clients.Client(connection).SendAsync("ReceiveMessage", message);
        return Ok();
    }

    /// <summary>Legacy SSO sign-in: the phone confirms the session of the sign-in QR.</summary>
    public HesResponse SoftwareVaultAuth(SoftwareVaultAuthDTO dto)
    {
        var reg = Registration;
        if (dto?.SessionId == null || !state.LegacySignIns.TryGetValue(dto.SessionId, out var session) || session.ApprovedBy != null)
            return Fail(ValvavanErrorCode.ProcessingError, "Unknown sign-in session");
        if (dto.SoftwareVaultId != reg.VaultId || dto.UserId != reg.UserId
            || (session.UserName != null && !string.Equals(session.UserName, reg.UserName, StringComparison.OrdinalIgnoreCase)))
            return Fail(ValvavanErrorCode.ProcessingError, "The vault does not belong to this user");
        session.ApprovedBy = reg.UserName;
        Console.WriteLine($"[server] legacy sign-in {dto.SessionId}: signed in as {reg.UserName} (vault {reg.VaultId})");
        return Ok();
    }

    public HesResponse UpdateSoftwareVaultInfo(SoftwareVaultInfoDTO dto)
    {
        var reg = Registration;
        if (dto?.Id != reg.VaultId) return Fail(ValvavanErrorCode.ProcessingError, "Not this vault");
        reg.Model = dto.Model; reg.Os = dto.OS; reg.AppVersion = dto.ClientAppVersion;
        Console.WriteLine($"[server] vault {reg.VaultId}: {dto.Model}, {dto.OS}, app {dto.ClientAppVersion}");
        return Ok();
    }

    public HesResponse GetWorkstationPasswordlessLogonSettings(string domainName) =>
        state.LogonSettings.TryGetValue(domainName ?? "", out var s)
            ? new HesResponse<WorkstationPasswordlessLogonSettingsDTO>
              {
                  Code = ValvavanErrorCode.Ok,
                  Data = new WorkstationPasswordlessLogonSettingsDTO { CspName = s[0], CertificateConfig = s[1], CertificateTemplateId = s[2] },
              }
            : Fail(ValvavanErrorCode.ProcessingError, $"no passwordless logon settings for '{domainName}'");

    public HesResponse SignEntraIdWorkstationCSR(JsonElement request) =>
        certificates.SignForPhone(MobileHub.Prop(request, "csrPem"), MobileHub.Prop(request, "tenantId")) is { } signed
            ? new HesResponse<object> { Code = ValvavanErrorCode.Ok, Data = new { signedCertificate = signed.Certificate, caPublicCertificate = signed.Ca } }
            : Fail(ValvavanErrorCode.ProcessingError, "the CSR was not signed");
}

/// <summary>The server's self-signed TLS certificate (written out as PEM for the phone side to trust) and its stand-in CA.</summary>
sealed class Certificates
{
    public readonly X509Certificate2 Tls;
    public readonly X509Certificate2 Ca;
    public readonly string TlsPemPath, TrustBundlePath;

    public Certificates()
    {
        // Kept across runs, so a phone side told once to trust it (SSL_CERT_FILE=TrustBundlePath) keeps trusting it.
        var dir = Path.Combine(Path.GetTempPath(), "server-standin");
        Directory.CreateDirectory(dir);
        var pfxPath = Path.Combine(dir, "tls.pfx");
        if (File.Exists(pfxPath))
            Tls = X509CertificateLoader.LoadPkcs12FromFile(pfxPath, null);
        else
        {
            using var key = RSA.Create(2048);
            var req = new CertificateRequest("CN=127.0.0.1", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var san = new SubjectAlternativeNameBuilder();
            san.AddIpAddress(IPAddress.Loopback);
            san.AddDnsName("localhost");
            req.CertificateExtensions.Add(san.Build());
            req.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
            req.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension([new Oid("1.3.6.1.5.5.7.3.1")], false));
            using var cert = req.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
            File.WriteAllBytes(pfxPath, cert.Export(X509ContentType.Pfx));
            Tls = X509CertificateLoader.LoadPkcs12FromFile(pfxPath, null);
        }
        TlsPemPath = Path.Combine(dir, "tls.pem");
        File.WriteAllText(TlsPemPath, Tls.ExportCertificatePem());
        // The system's CA bundle with this certificate added: what SSL_CERT_FILE names on the phone side.
        TrustBundlePath = Path.Combine(dir, "ca-bundle.pem");
        var system = new[] { "/etc/ssl/certs/ca-certificates.crt", "/etc/pki/tls/certs/ca-bundle.crt" }.FirstOrDefault(File.Exists);
        File.WriteAllText(TrustBundlePath, (system != null ? File.ReadAllText(system) + "\n" : "") + Tls.ExportCertificatePem() + "\n");

        using var caKey = RSA.Create(2048);
        var caReq = new CertificateRequest("CN=Stand-in Entra ID workstation CA", caKey, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        caReq.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
        caReq.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign | X509KeyUsageFlags.CrlSign, true));
        using var ca = caReq.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(5));
        Ca = X509CertificateLoader.LoadPkcs12(ca.Export(X509ContentType.Pfx), null);
    }

    /// <summary>Signs a workstation's CSR passed on by a phone: the signed certificate and the CA, as PEM.</summary>
    public (string Certificate, string Ca)? SignForPhone(string? csrPem, string? tenantId)
    {
        if (string.IsNullOrEmpty(csrPem) || string.IsNullOrEmpty(tenantId)) return null;
        try
        {
            using var signed = SignCsr(csrPem);
            Console.WriteLine($"[server] signed an Entra ID workstation CSR for tenant {tenantId}: {signed.Subject}");
            return (signed.ExportCertificatePem(), Ca.ExportCertificatePem());
        }
        catch (CryptographicException ex)
        {
            Console.WriteLine("[server] CSR refused: " + ex.Message);
            return null;
        }
    }

    /// <summary>Issues a leaf certificate for a PEM PKCS#10 request, signed by the stand-in CA.</summary>
    public X509Certificate2 SignCsr(string csrPem)
    {
        var req = CertificateRequest.LoadSigningRequestPem(csrPem, HashAlgorithmName.SHA256,
            CertificateRequestLoadOptions.UnsafeLoadCertificateExtensions, RSASignaturePadding.Pkcs1);
        req.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, false));
        req.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(
            [new Oid("1.3.6.1.5.5.7.3.2"), new Oid("1.3.6.1.4.1.311.20.2.2")], false));   // client auth, smart card logon
        return req.Create(Ca, DateTimeOffset.UtcNow.AddMinutes(-5), DateTimeOffset.UtcNow.AddYears(1),
            RandomNumberGenerator.GetBytes(16));
    }
}
