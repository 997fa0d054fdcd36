/*
 * Turns a raw JWT string into an AuthToken that carries its expiry as a UTC DateTimeOffset. Read
 * only decodes the header and payload, with no signature or lifetime check, and Parse builds on
 * it.
 */
using CyneZa.Auth;
using System;
using System.IdentityModel.Tokens.Jwt;

namespace CyneZa.Communication.Authorization
{
    internal static class AuthTokenJwt
    {
        public static AuthToken Parse(string rawData)
        {
            var jwt = Read(rawData);
            return new AuthToken(rawData, new DateTimeOffset(DateTime.SpecifyKind(jwt.ValidTo, DateTimeKind.Utc)));
        }

        public static JwtSecurityToken Read(string rawData)
        {
            return new JwtSecurityTokenHandler().ReadJwtToken(rawData);
        }
    }
}
