/*
 * The user and admin role strings, internal so only this assembly sees them.
 */
namespace CyneZa;

static class UserRoles
{
    internal const string User = "user";
    internal const string Admin = "admin";
}
