/*
 * Contract for storing FIDO2 credentials and their account-info list: saving new or existing
 * credentials, recording last logon, filtered listing, reading one, and deleting one or all.
 */
using CyneZa.DAL.Entities;
using System;
using System.Collections.Generic;

namespace CyneZa.Interfaces.Services
{
    public interface IFido2CredentialsService
    {
        void Save(Fido2Credential fido2Credential);

        void Save(Fido2Credential fido2Credential, string accountId);

        void UpdateLastLogonDateTime(string id);

        List<SSOAccountInfo> GetFido2CredentialsInfo(Func<SSOAccountInfo, bool> filter = null);

        Fido2Credential GetFido2Credential(string id);

        void Delete(string id);

        void DeleteAll();
    }
}
