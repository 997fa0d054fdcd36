/*
 * Wire strings for the two domain kinds, Entra ID and Active Directory.
 */
namespace CyneZa.Communication.DTO.ServerTasks;

public static class DomainTypes
{
    public const string EntraID = "entra_id";
    public const string ActiveDirectory = "active_directory";
}
