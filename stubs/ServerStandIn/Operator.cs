// Stands in for the server's operator console: commands on standard input create the requests the
// app scans (each prints the QR/link text), queue server tasks and set what the server tells the app.
using System.Security.Cryptography;
using OtpNet;

namespace ServerStandIn;

sealed class Operator(State state, Workstation workstation)
{
    const string Help = """
        commands:
          signup USER [DISPLAY NAME]                 cloud sign-up request (QR text)
          signin [USER]                              cloud sign-in request (QR text)
          legacy USER                                legacy (HES) registration (QR text)
          legacy-signin [USER]                       legacy (HES) sign-in session (QR text)
          workstation NAME [DOMAIN [FULLDOMAIN]]     name the stand-in workstation
          ws-account USER PASSWORD                   a Windows account of the workstation
          ws-approve on|off                          whether the server lets phones reach it
          ws-disable VSCNAME                         the user disables a smart card at the workstation (a legacy
                                                     phone is told at its next operation there)
          enrol pla|la|entrapla USER [ACCOUNTTYPE]   workstation enrolment request (QR text)
          unlock                                     workstation unlock request (QR text)
          logon-settings FULLDOMAIN CSP CONFIG TEMPLATE   passwordless logon settings of a domain
          task password USER|CREDID UPN PASSWORD [active_directory|entra_id] [DOMAIN]
          task sync USER|CREDID ACCOUNTID local|ad|entra|microsoft LOGIN PASSWORD [URL] [OTPSECRET]
          task delete USER|CREDID ACCOUNTID
          revoke USER|CREDID [forbid|off]             the phone is removed (mobile_not_found) or blocked (request_forbidden)
          version REQUIRED [RECOMMENDED]             app versions ("-" for none)
          profile sso|nfc|admin on|off | lifetime MINUTES | role user|admin | jwt MINUTES
          list                                       what the server keeps
        """;

    static string E(string s) => Uri.EscapeDataString(s);

    public void Run()
    {
        Console.WriteLine(Help);
        string? line;
        while ((line = Console.ReadLine()) != null)
        {
            var a = line.Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            if (a.Length == 0) continue;
            try
            {
                Execute(a);
            }
            catch (Exception ex) when (ex is IndexOutOfRangeException or FormatException or InvalidOperationException)
            {
                Console.WriteLine("? " + ex.Message + "\n" + Help);
            }
        }
    }

    void Execute(string[] a)
    {
        switch (a[0])
        {
            case "signup":
            {
                var id = State.NewId();
                state.SignUps[id] = new SignUpRequest { UserName = a[1], DisplayName = a.Length > 2 ? string.Join(' ', a[2..]) : a[1] };
                Qr($"action=signup&v=2&url={E(state.BaseUrl)}&requestId={id}");
                break;
            }
            case "signin":
            {
                var id = State.NewId();
                state.SignIns[id] = new SignInRequest { UserName = a.Length > 1 ? a[1] : null };
                Qr($"action=signin&v=2&url={E(state.BaseUrl)}&requestId={id}");
                break;
            }
            case "legacy":
            {
                var reg = new LegacyRegistration
                {
                    UserId = State.NewId(), SessionId = State.NewId(), VaultId = State.NewId(),
                    Secret = Base32Encoding.ToString(RandomNumberGenerator.GetBytes(20)), UserName = a[1],
                };
                state.Legacy[reg.SessionId] = reg;
                Qr($"action=signup&url={E(state.BaseUrl)}&userid={reg.UserId}&sessionId={reg.SessionId}" +
                   $"&vaultid={reg.VaultId}&secret={reg.Secret}&username={E(reg.UserName)}");
                break;
            }
            case "legacy-signin":
            {
                var id = State.NewId();
                state.LegacySignIns[id] = new SignInRequest { UserName = a.Length > 1 ? a[1] : null };
                Qr($"action=signin&url={E(state.BaseUrl)}&sessionId={id}");
                break;
            }
            case "ws-account":
                workstation.SetAccount(a[1], a[2]);
                Console.WriteLine($"workstation account {a[1]} set");
                break;
            case "ws-approve":
                workstation.Approved = a[1] == "on";
                Console.WriteLine($"workstation approved: {workstation.Approved}");
                break;
            case "ws-disable":
                workstation.DisableByUserAsync(a[1]).GetAwaiter().GetResult();
                break;
            case "workstation":
                workstation.Name = a[1];
                workstation.Domain = a.Length > 2 ? a[2] : "";
                workstation.FullDomain = a.Length > 3 ? a[3] : "";
                Console.WriteLine($"workstation {workstation.Id}: {workstation.Name} {workstation.Domain} {workstation.FullDomain}");
                break;
            case "enrol":
            {
                if (a[1] is not ("pla" or "la" or "entrapla")) throw new InvalidOperationException("enrol pla|la|entrapla");
                // "la" only names the account; "pla"/"entrapla" carry the token the workstation checks.
                var more = a[1] == "la"
                    ? $"&accounttype={(a.Length > 3 ? a[3] : workstation.Domain == "" ? "Local" : "Domain")}"
                    : $"&token={workstation.NewEnrolment(a[1], a[2])}&fulldomain={E(workstation.FullDomain)}";
                if (a[1] == "pla" && !state.LogonSettings.ContainsKey(workstation.FullDomain))
                    Console.WriteLine($"(no logon-settings for '{workstation.FullDomain}' yet: the phone will ask for them)");
                Qr($"action={a[1]}&wid={workstation.Id}&name={E(workstation.Name)}&username={E(a[2])}" +
                   $"&domain={E(workstation.Domain)}{more}&url={E(state.BaseUrl)}&connectionId={workstation.ConnectionId}");
                break;
            }
            case "unlock":
                Qr($"action=u&wid={workstation.Id}&name={E(workstation.Name)}&routingId={workstation.NewRoutingId()}" +
                   $"&url={E(state.BaseUrl)}&connectionId={workstation.ConnectionId}");
                break;
            case "logon-settings":
                state.LogonSettings[a[1]] = [a[2], a[3], a[4]];
                Console.WriteLine($"passwordless logon settings kept for {a[1]}");
                break;
            case "task":
                QueueTask(a);
                break;
            case "revoke":
                foreach (var cred in state.FindCredentials(a[1]))
                {
                    cred.Revoked = a.Length < 3 ? "mobile_not_found" : a[2] == "forbid" ? "request_forbidden" : null;
                    Console.WriteLine($"credential {cred.Id} of {cred.UserName}: {cred.Revoked ?? "allowed again"}");
                }
                break;
            case "version":
                state.RequiredVersion = a[1] == "-" ? null : a[1];
                state.RecommendedVersion = a.Length > 2 && a[2] != "-" ? a[2] : null;
                Console.WriteLine($"required app version {state.RequiredVersion ?? "none"}, recommended {state.RecommendedVersion ?? "none"}");
                break;
            case "profile":
                switch (a[1])
                {
                    case "sso": state.SsoAccountsManagement = a[2] == "on"; break;
                    case "nfc": state.CanConfigureNfc = a[2] == "on"; break;
                    case "admin": state.ConsoleAdmin = a[2] == "on"; break;
                    case "lifetime": state.AppAuthSessionLifetime = int.Parse(a[2]); break;
                    case "jwt": state.JwtLifetimeMinutes = int.Parse(a[2]); break;
                    case "role": state.Role = a[2]; break;
                    default: throw new InvalidOperationException("unknown profile flag " + a[1]);
                }
                Console.WriteLine($"profile: sso={state.SsoAccountsManagement} nfc={state.CanConfigureNfc} admin={state.ConsoleAdmin} " +
                                  $"lifetime={state.AppAuthSessionLifetime} role={state.Role} jwt={state.JwtLifetimeMinutes}min");
                break;
            case "list":
                foreach (var c in state.Credentials.Values)
                    Console.WriteLine($"credential {c.Id} user={c.UserName} counter={c.SignCount} model={c.Model} " +
                                      $"tasks={state.Tasks.GetValueOrDefault(c.Id)?.Count ?? 0}");
                foreach (var r in state.Legacy.Values)
                    Console.WriteLine($"legacy user={r.UserName} vault={r.VaultId} registered={r.RsaPublicKey != null}");
                foreach (var (id, r) in state.SignIns)
                    Console.WriteLine($"sign-in {id} user={r.UserName ?? "any"} approved-by={r.ApprovedBy ?? "-"}");
                foreach (var (id, r) in state.LegacySignIns)
                    Console.WriteLine($"legacy sign-in {id} user={r.UserName ?? "any"} approved-by={r.ApprovedBy ?? "-"}");
                workstation.List();
                break;
            default:
                Console.WriteLine(Help);
                break;
        }
    }

    /// <summary>Queues the task for each phone (kept credential) of the user, encrypted for that phone.</summary>
    void QueueTask(string[] a)
    {
        var creds = state.FindCredentials(a[2]);
        if (creds.Count == 0) throw new InvalidOperationException("no credential of " + a[2]);
        if (a[1] == "password") workstation.SetAccount(a[3], a[4]);   // the server changed the password in the directory
        foreach (var cred in creds)
        {
            var task = new ServerTaskItem { Id = State.NewId() };
            switch (a[1])
            {
                case "password":
                    // Plain JSON with only the password encrypted for the phone.
                    task.Type = "password_update";
                    task.Data = System.Text.Json.JsonSerializer.Serialize(new
                    {
                        userPrincipalName = a[3],
                        encryptedPassword = Convert.ToBase64String(State.RsaEncrypt(cred.EncryptionKey, System.Text.Encoding.UTF8.GetBytes(a[4]))),
                        domainType = a.Length > 5 ? a[5] : "active_directory",
                        domainName = a.Length > 6 ? a[6] : workstation.Domain,
                    });
                    break;
                case "sync":
                    task.Type = "sync_account";
                    task.Data = State.EncryptTaskData(cred.EncryptionKey, new
                    {
                        accountId = a[3], loginType = LoginType(a[4]), login = a[5], password = a[6],
                        otpSecret = a.Length > 8 ? a[8] : null,
                        urls = a.Length > 7 ? new[] { a[7] } : [], apps = Array.Empty<string>(),
                    });
                    break;
                case "delete":
                    task.Type = "delete_account";
                    task.Data = State.EncryptTaskData(cred.EncryptionKey, new { accountId = a[3] });
                    break;
                default:
                    throw new InvalidOperationException("task password|sync|delete");
            }
            var tasks = state.Tasks.GetOrAdd(cred.Id, _ => []);
            lock (tasks) tasks.Add(task);
            Console.WriteLine($"task {task.Id} ({task.Type}) queued for {cred.UserName}, credential {cred.Id}");
        }
    }

    /// <summary>The app's LoginType numbers (Communication/DTO/ServerTasks/LoginType.cs).</summary>
    static int LoginType(string name) => name switch
    {
        "local" => 1, "ad" => 2, "entra" => 3, "microsoft" => 4,
        _ => throw new InvalidOperationException("login type local|ad|entra|microsoft"),
    };

    static void Qr(string query) => Console.WriteLine("QR: valvavan://authenticator/?" + query);
}
