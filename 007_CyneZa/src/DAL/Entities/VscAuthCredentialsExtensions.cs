using System;
using CyneZa.Models.Workstations;

namespace CyneZa.DAL.Entities
{
    public static class VscAuthCredentialsExtensions
    {
        /// <summary>
        /// The model of a stored credential; the PIN and the HOTP secret stay in the entity.
        /// </summary>
        public static VscAuthCredentialsModel ToModel(this VscAuthCredentials credentials)
        {
            return new VscAuthCredentialsModel
            {
                Id = credentials.Id,
                WorkstationId = credentials.WorkstationId,
                DesktopName = credentials.DesktopName,
                UserName = credentials.UserName,
                VscName = credentials.VscName,
                Domain = credentials.Domain,
                FullDomain = credentials.FullDomain,
                CreatedDateTime = credentials.CreatedDateTime,
                LastLogonTime = credentials.LastLogonDateTime,
                LastModifiedPasswordDateTime = credentials.CreatedDateTime,
                OfflineId = credentials.OfflineId,
                Counter = credentials.Counter,
                HotpMaxCounts = credentials.HotpMaxCounts,
                OtpCodeLength = credentials.OtpCodeLength,
                HasOfflinePassword = credentials.HotpSecret != null,
                ServerUrl = credentials.ServerUrl,
                IsCloudServer = credentials.IsCloudServer,
                SSOAccountId = credentials.SSOAccountId
            };
        }
    }
}
