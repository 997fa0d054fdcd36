/*
 * Login kinds; explicit values keep each number fixed if members are reordered.
 */
namespace CyneZa.Communication.DTO.ServerTasks;

public enum LoginType
{
    WebApp = 0,
    Local = 1,
    ActiveDirectory = 2,
    EntraId = 3,
    Microsoft = 4,
}
