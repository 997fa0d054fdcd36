// Stands in for the app's server (HES / cloud): what it keeps from what it was sent and told
// (sign-up/sign-in requests, the phones' credentials and keys, queued server tasks, profile flags),
// the JWTs it signs, and the encryption of task data for a phone.
using System.Buffers.Text;
using System.Collections.Concurrent;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Fido2NetLib;
using Fido2NetLib.Objects;
using Microsoft.IdentityModel.Tokens;

namespace ServerStandIn;

/// <summary>A sign-up request made by the operator; the creation options are made when the phone asks.</summary>
sealed class SignUpRequest
{
    public string UserName = "";
    public string DisplayName = "";
    public CredentialCreateOptions? Options;
    public string? CredentialId;
}

/// <summary>A phone credential kept at sign-up.</summary>
sealed class PhoneCredential
{
    public string Id = "";               // base64url credential id
    public byte[] RawId = [];
    public byte[] UserHandle = [];
    public string UserName = "";
    public byte[] PublicKey = [];
    public uint SignCount;
    public string EncryptionKey = "";    // the phone's RSA public key, Base64
    public string Os = "", Model = "", AppVersion = "";
    public byte[] NfcKey = RandomNumberGenerator.GetBytes(4);
    public string? Revoked;              // set by the operator: "mobile_not_found" or "request_forbidden"
}

/// <summary>A sign-in (SSO authorization) request, or a JWT request, waiting for an assertion.</summary>
sealed class SignInRequest
{
    public string? UserName;             // null: any kept credential may answer
    public AssertionOptions? Options;
    public string? ApprovedBy;
}

/// <summary>A legacy (HES) registration made by the operator.</summary>
sealed class LegacyRegistration
{
    public string UserId = "", SessionId = "", VaultId = "", Secret = "", UserName = "";
    public string? RsaPublicKey;         // kept from RegisterSoftwareVault
    public string? Model, Os, AppVersion;
}

sealed class ServerTaskItem
{
    public string Id = "", Type = "", Data = "";
}

sealed class State
{
    public readonly string BaseUrl;      // what the QR texts carry
    public readonly string RpId;         // the app later reaches the server at "https://" + RpId
    public readonly Fido2 Fido2;
    readonly SymmetricSecurityKey _jwtKey = new(RandomNumberGenerator.GetBytes(32));

    public readonly ConcurrentDictionary<string, SignUpRequest> SignUps = new();
    public readonly ConcurrentDictionary<string, SignInRequest> SignIns = new();
    public readonly ConcurrentDictionary<string, SignInRequest> JwtRequests = new();
    public readonly ConcurrentDictionary<string, PhoneCredential> Credentials = new();
    public readonly ConcurrentDictionary<string, LegacyRegistration> Legacy = new();   // by session id
    public readonly ConcurrentDictionary<string, SignInRequest> LegacySignIns = new(); // by session id
    public readonly ConcurrentDictionary<string, byte[]> LegacyChallenges = new();
    public readonly ConcurrentDictionary<string, List<ServerTaskItem>> Tasks = new();  // by credential id
    public readonly ConcurrentDictionary<string, string[]> LogonSettings = new(StringComparer.OrdinalIgnoreCase);

    // Told by the operator.
    public string? RequiredVersion, RecommendedVersion;
    public bool SsoAccountsManagement = true, CanConfigureNfc = true, ConsoleAdmin;
    public int AppAuthSessionLifetime = 15, JwtLifetimeMinutes = 60;
    public string Role = "user";

    public State(string baseUrl)
    {
        BaseUrl = baseUrl;
        RpId = new Uri(baseUrl).Authority;
        var origins = new HashSet<string> { baseUrl, "https://" + RpId, "http://" + RpId };
        Fido2 = new Fido2(new Fido2Configuration
        {
            ServerDomain = RpId,
            ServerName = "Server stand-in",
            Origins = origins,
        });
    }

    public static string NewId() => Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();

    public static string B64Url(byte[] data) => Base64Url.EncodeToString(data);

    /// <summary>The kept credential of that id, or all those of that user.</summary>
    public List<PhoneCredential> FindCredentials(string userNameOrId) =>
        Credentials.TryGetValue(userNameOrId, out var c) ? [c]
        : Credentials.Values.Where(x => string.Equals(x.UserName, userNameOrId, StringComparison.OrdinalIgnoreCase)).ToList();

    /// <summary>Assertion options for the kept credentials (of one user when given).</summary>
    public AssertionOptions MakeAssertionOptions(string? userName)
    {
        var allowed = Credentials.Values
            .Where(c => userName == null || string.Equals(c.UserName, userName, StringComparison.OrdinalIgnoreCase))
            .Select(c => new PublicKeyCredentialDescriptor(c.RawId))
            .ToList();
        return Fido2.GetAssertionOptions(new GetAssertionOptionsParams
        {
            AllowedCredentials = allowed,
            UserVerification = UserVerificationRequirement.Required,
        });
    }

    /// <summary>Checks an assertion against the kept public key and counter; returns the credential.</summary>
    public async Task<PhoneCredential> VerifyAssertionAsync(JsonNode? assertionNode, SignInRequest request)
    {
        var raw = assertionNode.Deserialize<AuthenticatorAssertionRawResponse>()
                  ?? throw new InvalidOperationException("no assertion");
        var cred = Credentials.GetValueOrDefault(raw.Id) ?? throw new InvalidOperationException("unknown credential " + raw.Id);
        if (request.UserName != null && !string.Equals(cred.UserName, request.UserName, StringComparison.OrdinalIgnoreCase))
            throw new InvalidOperationException("credential of another user");
        var result = await Fido2.MakeAssertionAsync(new MakeAssertionParams
        {
            AssertionResponse = raw,
            OriginalOptions = request.Options ?? throw new InvalidOperationException("no options were asked for"),
            StoredPublicKey = cred.PublicKey,
            StoredSignatureCounter = cred.SignCount,
            IsUserHandleOwnerOfCredentialIdCallback = (args, _) =>
                Task.FromResult(args.UserHandle.AsSpan().SequenceEqual(cred.UserHandle)),
        });
        cred.SignCount = result.SignCount;
        return cred;
    }

    public string IssueJwt(PhoneCredential cred)
    {
        var header = new JwtHeader(new SigningCredentials(_jwtKey, SecurityAlgorithms.HmacSha256));
        var now = DateTimeOffset.UtcNow;
        // Written as raw claims: the app reads the role under its full URI and "is_console_admin".
        var payload = new JwtPayload
        {
            ["sub"] = cred.Id,
            ["name"] = cred.UserName,
            ["http://schemas.microsoft.com/ws/2008/06/identity/claims/role"] = Role,
            ["is_console_admin"] = ConsoleAdmin ? "true" : "false",
            ["iss"] = BaseUrl,
            ["iat"] = now.ToUnixTimeSeconds(),
            ["nbf"] = now.ToUnixTimeSeconds(),
            ["exp"] = now.AddMinutes(JwtLifetimeMinutes).ToUnixTimeSeconds(),
        };
        return new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken(header, payload));
    }

    /// <summary>The subject of a bearer JWT this server signed, or null when it is not valid.</summary>
    string? JwtSubject(string? jwt)
    {
        if (string.IsNullOrEmpty(jwt)) return null;
        try
        {
            new JwtSecurityTokenHandler().ValidateToken(jwt, new TokenValidationParameters
            {
                IssuerSigningKey = _jwtKey,
                ValidateIssuer = false,
                ValidateAudience = false,
                ClockSkew = TimeSpan.FromSeconds(30),
            }, out var token);
            return ((JwtSecurityToken)token).Subject;
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>The kept credential a bearer JWT was issued for.</summary>
    public PhoneCredential? CredentialFromJwt(string? jwt) =>
        JwtSubject(jwt) is { } sub ? Credentials.GetValueOrDefault(sub) : null;

    /// <summary>The legacy registration (software vault) a bearer JWT was issued for.</summary>
    public LegacyRegistration? RegistrationFromJwt(string? jwt) =>
        JwtSubject(jwt) is { } sub ? Legacy.Values.FirstOrDefault(r => r.VaultId == sub && r.RsaPublicKey != null) : null;

    /// <summary>The phone's RSA key, sent at sign-up as Base64 DER (SubjectPublicKeyInfo or PKCS#1).</summary>
    static RSA ImportPhoneKey(string base64Key)
    {
        var der = Convert.FromBase64String(base64Key);
        var rsa = RSA.Create();
        try { rsa.ImportSubjectPublicKeyInfo(der, out _); }
        catch (CryptographicException) { rsa.ImportRSAPublicKey(der, out _); }
        return rsa;
    }

    /// <summary>RSA PKCS#1 v1.5, as the phone decrypts.</summary>
    public static byte[] RsaEncrypt(string base64Key, byte[] data)
    {
        using var rsa = ImportPhoneKey(base64Key);
        return rsa.Encrypt(data, RSAEncryptionPadding.Pkcs1);
    }

    /// <summary>The hybrid envelope 004's ServerTaskDataDecryptor reads: {"v":1,"k","n","c"}.</summary>
    public static string EncryptTaskData(string base64Key, object value)
    {
        var plaintext = JsonSerializer.SerializeToUtf8Bytes(value);
        var key = RandomNumberGenerator.GetBytes(32);
        var nonce = RandomNumberGenerator.GetBytes(12);
        var sealedBytes = new byte[plaintext.Length + 16];
        using (var aes = new AesGcm(key, 16))
            aes.Encrypt(nonce, plaintext, sealedBytes.AsSpan(0, plaintext.Length), sealedBytes.AsSpan(plaintext.Length));
        return JsonSerializer.Serialize(new JsonObject
        {
            ["v"] = 1,
            ["k"] = Convert.ToBase64String(RsaEncrypt(base64Key, key)),
            ["n"] = Convert.ToBase64String(nonce),
            ["c"] = Convert.ToBase64String(sealedBytes),
        });
    }

    public static bool VerifyRsaSignature(string base64Key, byte[] data, byte[] signature)
    {
        using var rsa = ImportPhoneKey(base64Key);
        return rsa.VerifyData(data, signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
    }

    public static string Utf8(byte[] b) => Encoding.UTF8.GetString(b);
}
