// Stands in for the app's server (the cloud server of WebApiClient / HesApiRequests and its hub
// "mobileHub", and the legacy server of api/Identity/* and HesMobileConnection) and for a workstation
// behind it. It is not the real server: it answers exactly the calls the app makes, from what it has
// been sent and told, bound to 127.0.0.1 only. Operator commands are read from standard input.
//
// Start: dotnet run --project stubs/ServerStandIn -- --port PORT [--http]
// HTTPS with a self-signed certificate by default. The relying party id is the server's authority
// (127.0.0.1, with ":PORT" unless PORT is 443), and the app reaches a cloud server again at
// "https://" + that id (JWT, tasks, mobileHub) while it matches workstation QRs by host only: so the
// whole app runs against --port 443; other ports serve what the QR text addresses. --http serves
// plain HTTP (for curl).
using System.Net;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;
using Fido2NetLib;
using Fido2NetLib.Objects;
using OtpNet;
using ServerStandIn;
using Valvavan.SDK.Communication;
using Valvavan.SDK.Communication.HES.DTO;
using Valvavan.SDK.Communication.HES.DTO.MobileClient;

int port = 0;
bool plainHttp = false;
for (int i = 0; i < args.Length; i++)
{
    if (args[i] == "--port" && i + 1 < args.Length) port = int.Parse(args[++i]);
    else if (args[i] == "--http") plainHttp = true;
}
if (port <= 0)
{
    Console.Error.WriteLine("usage: ServerStandIn --port PORT [--http]");
    return 2;
}

var baseUrl = new UriBuilder(plainHttp ? "http" : "https", "127.0.0.1", port).Uri.GetLeftPart(UriPartial.Authority);
var state = new State(baseUrl);
var certificates = new Certificates();

var builder = WebApplication.CreateSlimBuilder();
builder.Logging.SetMinimumLevel(LogLevel.Warning);
builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, port, listen =>
{
    if (!plainHttp) listen.UseHttps(certificates.Tls);
}));
builder.Services.AddSingleton(state);
builder.Services.AddSingleton(certificates);
builder.Services.AddSingleton<Workstation>();
builder.Services.AddSignalR();
var app = builder.Build();

var stj = JsonSerializerOptions.Default;           // the app's HesApiRequests serializes with the defaults
IResult Json(object value) => Results.Content(JsonSerializer.Serialize(value, JsonSerializerOptions.Web), "application/json");
IResult Fido(string json) => Results.Content(json, "application/json");
IResult Data(object? data) => Json(new { succeeded = true, data });
IResult Error(int status, string code, string message) =>
    Results.Json(new { errorCode = code, errorMessage = message, succeeded = false }, statusCode: status);
static async Task<JsonNode?> Body(HttpRequest r) => await JsonNode.ParseAsync(r.Body);
static string? Bearer(HttpRequest r)
{
    var h = r.Headers.Authorization.ToString();
    return h.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? h[7..].Trim() : r.Query["access_token"];
}
void Say(string text) => Console.WriteLine("[server] " + text);

// ---- Cloud server: FIDO2 sign-up / sign-in (paths of Communication/HesApiRequests.cs) ----

app.MapGet("/api/mobile/signup-options/{requestId}", (string requestId) =>
{
    if (!state.SignUps.TryGetValue(requestId, out var request) || request.CredentialId != null)
        return Results.BadRequest();
    var user = new Fido2User
    {
        Id = RandomNumberGenerator.GetBytes(16),
        Name = request.UserName,
        DisplayName = request.DisplayName,
    };
    request.Options = state.Fido2.RequestNewCredential(new RequestNewCredentialParams
    {
        User = user,
        ExcludeCredentials = [],
        AuthenticatorSelection = new AuthenticatorSelection { UserVerification = UserVerificationRequirement.Required },
        AttestationPreference = AttestationConveyancePreference.None,
    });
    Say($"sign-up {requestId}: creation options sent for {request.UserName}");
    return Fido(request.Options.ToJson());
});

app.MapPost("/api/mobile/signup/{requestId}", async (string requestId, HttpRequest http) =>
{
    if (!state.SignUps.TryGetValue(requestId, out var request) || request.Options == null || request.CredentialId != null)
        return Results.BadRequest();
    var body = await Body(http);
    try
    {
        var attestation = body?["attestationResponse"].Deserialize<AuthenticatorAttestationRawResponse>()
                          ?? throw new InvalidOperationException("no attestation");
        var made = await state.Fido2.MakeNewCredentialAsync(new MakeNewCredentialParams
        {
            AttestationResponse = attestation,
            OriginalOptions = request.Options,
            IsCredentialIdUniqueToUserCallback = (args, _) =>
                Task.FromResult(!state.Credentials.ContainsKey(State.B64Url(args.CredentialId))),
        });
        var encryptionKey = (string?)body!["encryptionKey"] ?? "";
        State.RsaEncrypt(encryptionKey, [0]);   // the key must be usable for the tasks
        var cred = new PhoneCredential
        {
            Id = State.B64Url(made.Id),
            RawId = made.Id,
            UserHandle = request.Options.User.Id,
            UserName = request.UserName,
            PublicKey = made.PublicKey,
            SignCount = made.SignCount,
            EncryptionKey = encryptionKey,
            Os = (string?)body["os"] ?? "",
            Model = (string?)body["model"] ?? "",
            AppVersion = (string?)body["clientAppVersion"] ?? "",
        };
        state.Credentials[cred.Id] = cred;
        request.CredentialId = cred.Id;
        Say($"sign-up {requestId}: credential {cred.Id} kept for {cred.UserName} ({cred.Model}, {cred.Os}, app {cred.AppVersion})");
        return Results.Ok();
    }
    catch (Exception ex) when (ex is Fido2VerificationException or InvalidOperationException or FormatException or CryptographicException or JsonException)
    {
        Say($"sign-up {requestId} refused: {ex.Message}");
        return Results.BadRequest();
    }
});

app.MapGet("/api/mobile/signin-options/{requestId}", (string requestId) =>
{
    if (!state.SignIns.TryGetValue(requestId, out var request) || request.ApprovedBy != null)
        return Results.BadRequest();
    request.Options = state.MakeAssertionOptions(request.UserName);
    return Fido(request.Options.ToJson());
});

app.MapPost("/api/mobile/signin/{requestId}", async (string requestId, HttpRequest http) =>
{
    if (!state.SignIns.TryGetValue(requestId, out var request) || request.ApprovedBy != null)
        return Results.BadRequest();
    try
    {
        var cred = await state.VerifyAssertionAsync((await Body(http))?["assertionResponse"], request);
        request.ApprovedBy = cred.UserName;
        Say($"sign-in {requestId}: signed in as {cred.UserName} (credential {cred.Id}, counter {cred.SignCount})");
        return Results.Ok();
    }
    catch (Exception ex) when (ex is Fido2VerificationException or InvalidOperationException or JsonException)
    {
        Say($"sign-in {requestId} refused: {ex.Message}");
        return Results.BadRequest();
    }
});

// ---- Cloud server: the calls of WebApiClient, each answered with a ValvavanResponse ----

app.MapGet("/api/mobile/jwt-options", () =>
{
    var requestId = State.NewId();
    var request = new SignInRequest { Options = state.MakeAssertionOptions(null) };
    state.JwtRequests[requestId] = request;
    return Fido($"{{\"succeeded\":true,\"data\":{{\"requestId\":\"{requestId}\",\"options\":{request.Options.ToJson()}}}}}");
});

app.MapPost("/api/mobile/jwt/{requestId}", async (string requestId, HttpRequest http) =>
{
    if (!state.JwtRequests.TryRemove(requestId, out var request))
        return Error(400, "request_invalid", "unknown JWT request");
    try
    {
        var cred = await state.VerifyAssertionAsync((await Body(http))?["assertionResponse"], request);
        return cred.Revoked != null ? Revoked(cred) : Data(state.IssueJwt(cred));
    }
    catch (Exception ex) when (ex is Fido2VerificationException or InvalidOperationException or JsonException)
    {
        Say($"JWT request refused: {ex.Message}");
        return Error(400, "credentials_invalid", ex.Message);
    }
});

IResult Revoked(PhoneCredential cred) =>
    Error(cred.Revoked == "mobile_not_found" ? 404 : 403, cred.Revoked!, "the phone's access was revoked");

app.MapGet("/api/mobile/verify-access", (HttpRequest http) =>
    state.CredentialFromJwt(Bearer(http)) is not { } cred ? Results.Unauthorized()
    : cred.Revoked != null ? Revoked(cred) : Data(null));

app.MapGet("/api/mobile/user-profile", (HttpRequest http) =>
    state.CredentialFromJwt(Bearer(http)) is null ? Results.Unauthorized() : Data(new JsonObject
    {
        ["isSsoAccountsManagmentEnabled"] = state.SsoAccountsManagement,
        ["canConfigureNfc"] = state.CanConfigureNfc,
        ["appAuthSessionLifetime"] = state.AppAuthSessionLifetime,
    }));

app.MapGet("/api/mobile/server-tasks", (HttpRequest http) =>
{
    var cred = state.CredentialFromJwt(Bearer(http));
    if (cred is null) return Results.Unauthorized();
    var tasks = state.Tasks.GetValueOrDefault(cred.Id) ?? [];
    lock (tasks)
        return Data(tasks.Select(t => new { id = t.Id, type = t.Type, data = t.Data }).ToList());
});

app.MapPost("/api/mobile/server-task-acknowledge/{taskId}", (string taskId, HttpRequest http) =>
{
    var cred = state.CredentialFromJwt(Bearer(http));
    if (cred is null) return Results.Unauthorized();
    var tasks = state.Tasks.GetValueOrDefault(cred.Id) ?? [];
    lock (tasks)
        if (tasks.RemoveAll(t => t.Id == taskId) == 0) return Error(404, "request_invalid", "no such task");
    Say($"task {taskId} acknowledged by {cred.UserName}");
    return Data(null);
});

app.MapGet("/api/mobile/nfc-protection-key", (HttpRequest http) =>
    state.CredentialFromJwt(Bearer(http)) is { } cred ? Data(Convert.ToBase64String(cred.NfcKey)) : Results.Unauthorized());

app.MapGet("/api/mobile/workstation-state/{workstationId}", (string workstationId, HttpRequest http, Workstation ws) =>
{
    if (state.CredentialFromJwt(Bearer(http)) is null) return Results.Unauthorized();
    if (workstationId != ws.Id) return Error(404, "workstation_not_found", "unknown workstation");
    if (!ws.Approved) return Error(403, "workstation_not_approved", "workstation not approved");
    return Data(true);
});

app.MapGet("/api/mobile/version-compatibility/{version}", (string version) =>
{
    static bool Below(string current, string? wanted) =>
        wanted != null && (!System.Version.TryParse(current, out var c) || !System.Version.TryParse(wanted, out var w) || c < w);
    var status = Below(version, state.RequiredVersion) ? "required_update"
               : Below(version, state.RecommendedVersion) ? "recommended_update" : "ok";
    return Data(new JsonObject { ["status"] = status });
});

app.MapGet("/api/mobile/ping", () => Data(null));

// ---- Legacy server: api/Identity/* (HesApiRequests) and the HES3 migration (WebApiClient) ----

IResult HesError(ValvavanErrorCode code, string message) =>
    Results.Content(JsonSerializer.Serialize(new HesResponse { Code = code, Message = message }, stj), "application/json", statusCode: 400);

app.MapPost("/api/Identity/RegisterSoftwareVault", async (HttpRequest http) =>
{
    var dto = await JsonSerializer.DeserializeAsync<SoftwareVaultRegisterDTO>(http.Body, JsonSerializerOptions.Web);
    if (dto?.SessionId == null || !state.Legacy.TryGetValue(dto.SessionId, out var reg) || reg.UserId != dto.UserId
        || dto.SoftwareVaultInfo?.Id != reg.VaultId)
        return HesError(ValvavanErrorCode.RegistrationFailed, "Unknown registration");
    var totp = new Totp(Base32Encoding.ToBytes(reg.Secret));
    if (!totp.VerifyTotp(dto.VerificationCode ?? "", out _, new VerificationWindow(1, 1)))
        return HesError(ValvavanErrorCode.RegistrationFailed, "Wrong verification code");
    reg.RsaPublicKey = dto.SoftwareVaultInfo.RSAPublicKey;
    reg.Model = dto.SoftwareVaultInfo.Model; reg.Os = dto.SoftwareVaultInfo.OS; reg.AppVersion = dto.SoftwareVaultInfo.ClientAppVersion;
    Say($"legacy registration of {reg.UserName}: vault {reg.VaultId} registered ({reg.Model}, {reg.Os})");
    return Results.Ok();
});

string NewChallenge()
{
    var challenge = RandomNumberGenerator.GetBytes(24);
    var text = Convert.ToBase64String(challenge);
    state.LegacyChallenges[text] = challenge;
    return text;
}

LegacyRegistration? CheckVaultSignature(TokenCredentialsDTO? dto)
{
    if (dto?.TokenChallenge == null || !state.LegacyChallenges.TryRemove(dto.TokenChallenge, out var challenge)) return null;
    var reg = state.Legacy.Values.FirstOrDefault(r => r.VaultId == dto.RecipientId && r.RsaPublicKey != null);
    if (reg == null) return null;
    try { return State.VerifyRsaSignature(reg.RsaPublicKey!, challenge, Convert.FromBase64String(dto.Signature ?? "")) ? reg : null; }
    catch (Exception ex) when (ex is FormatException or CryptographicException) { return null; }
}

app.MapGet("/api/Identity/TokenChallenge", () => Results.Text(NewChallenge()));

app.MapPost("/api/Identity/SoftwareVaultToken", async (HttpRequest http) =>
{
    var reg = CheckVaultSignature(await JsonSerializer.DeserializeAsync<TokenCredentialsDTO>(http.Body, JsonSerializerOptions.Web));
    if (reg == null) return HesError(ValvavanErrorCode.RegistrationFailed, "Signature not accepted");
    return Results.Text(state.IssueJwt(new PhoneCredential { Id = reg.VaultId, UserName = reg.UserName }));
});

app.MapGet("/api/mobile/hes3-migration-challenge", () => Data(NewChallenge()));

app.MapPost("/api/mobile/hes3-migration-exchange", async (HttpRequest http) =>
{
    var reg = CheckVaultSignature(await JsonSerializer.DeserializeAsync<TokenCredentialsDTO>(http.Body, JsonSerializerOptions.Web));
    if (reg == null) return Error(400, "credentials_invalid", "Signature not accepted");
    var requestId = State.NewId();
    state.SignUps[requestId] = new SignUpRequest { UserName = reg.UserName, DisplayName = reg.UserName };
    Say($"legacy vault {reg.VaultId} of {reg.UserName} exchanged for sign-up request {requestId}");
    return Data(requestId);
});

// ---- SignalR ----

app.Use(async (ctx, next) =>
{
    // The hubs take the JWT as a bearer token (header or access_token query): the cloud hub one
    // from GetJwtRequest, the legacy hub one from api/Identity/SoftwareVaultToken.
    if (ctx.Request.Path.StartsWithSegments("/mobileHub"))
    {
        var cred = state.CredentialFromJwt(Bearer(ctx.Request));
        if (cred is null) { ctx.Response.StatusCode = 401; return; }
        ctx.Items["credential"] = cred;
    }
    else if (ctx.Request.Path.StartsWithSegments(LegacyHubPath))
    {
        var reg = state.RegistrationFromJwt(Bearer(ctx.Request));
        if (reg is null) { ctx.Response.StatusCode = 401; return; }
        ctx.Items["registration"] = reg;
    }
    await next();
});
app.MapHub<MobileHub>("/mobileHub");
app.MapHub<LegacyHub>(LegacyHubPath);

app.Lifetime.ApplicationStarted.Register(() =>
{
    Say($"listening on {baseUrl} (relying party id {state.RpId})");
    if (!plainHttp) Say($"TLS certificate (self-signed): {certificates.TlsPemPath}; start the phone side with SSL_CERT_FILE={certificates.TrustBundlePath}");
    var ws = app.Services.GetRequiredService<Workstation>();
    _ = Task.Run(() => new Operator(state, ws).Run());
});
app.Run();
return 0;

partial class Program
{
    /// <summary>The legacy server's hub path, as HesMobileConnection builds it from the server URL.</summary>
    const string LegacyHubPath = "/mobileClientHub";
}
