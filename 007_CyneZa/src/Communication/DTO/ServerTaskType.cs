/*
 * Names the server task type strings, with one domain-only task and two mobile tasks.
 */
namespace CyneZa.Communication.DTO;

public static class ServerTaskType
{
    // domain-only
    public const string PasswordUpdate = "password_update";

    // mobile tasks
    public const string SyncAccount = "sync_account";
    public const string DeleteAccount = "delete_account";
}
