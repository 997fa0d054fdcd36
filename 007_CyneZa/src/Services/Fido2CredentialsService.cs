/*
 * Keeps FIDO2 credentials in per-id secure files and a parallel list of SSOAccountInfo entries in
 * one secure file. The list is read once into a static cache shared by every instance. Save,
 * UpdateLastLogonDateTime and Delete change that cached list in place and then write the whole
 * list back. Credential files are written or removed before the list is saved.
 */
using CyneZa.DAL.Entities;
using CyneZa.DAL.Interfaces;
using CyneZa.Interfaces.Services;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace CyneZa.Services
{
    /// <summary>
    /// Service that manages credential data
    /// </summary>
    public class Fido2CredentialsService : IFido2CredentialsService
    {
        private const string CREDENTIALS_INFO_FILE_NAME = "Credentials";
        private readonly ISecureFileManager<Fido2Credential> _fido2CredentialsRepository;
        private readonly ISecureFileManager<List<SSOAccountInfo>> _ssoAccountsInfoRepository;
        private readonly ILogger<Fido2CredentialsService> _logger;
        /// <summary>
        /// Static, so every instance shares one cached list. It stays null until
        /// GetFido2CredentialInfoList loads it, and it stays null if that read fails while the file
        /// exists.
        /// </summary>
        private static List<SSOAccountInfo> _ssoAccountsInfoList;

        public Fido2CredentialsService(ISecureFileManager<Fido2Credential> fido2CredentialsRepository,
                                       ISecureFileManager<List<SSOAccountInfo>> ssoAccountsInfoRepository,
                                       ILogger<Fido2CredentialsService> logger)
        {
            _fido2CredentialsRepository = fido2CredentialsRepository;
            _ssoAccountsInfoRepository = ssoAccountsInfoRepository;
            _logger = logger;
        }

        public void Save(Fido2Credential fido2Credential)
        {
            // The local variable shadows the static field but holds the same cached list
            // reference.
            var _ssoAccountsInfoList = GetFido2CredentialInfoList();
            // Only a non-empty id already in the account list counts as an update. Any other id,
            // including one set but not listed, is replaced by a new GUID in the other Save
            // overload.
            if (!string.IsNullOrEmpty(fido2Credential.Id)
                && _ssoAccountsInfoList != null && _ssoAccountsInfoList.Any(c => c.Id == fido2Credential.Id))
            {
                _fido2CredentialsRepository.Save(fido2Credential.Id, fido2Credential);
                _logger.LogInformation("Successfully updated credential");
            }
            else
            {
                var accountId = Guid.NewGuid().ToString();
                Save(fido2Credential, accountId);
            }
        }

        public void UpdateLastLogonDateTime(string id)
        {
            var _ssoAccountsInfoList = GetFido2CredentialInfoList();
            if (_ssoAccountsInfoList != null && _ssoAccountsInfoList.Any(c => c.Id == id))
            {
                var accountInfo = _ssoAccountsInfoList.FirstOrDefault(c => c.Id == id);
                // Changes the cached entry in place, so saving the list persists it. An unknown id
                // changes and saves nothing.
                accountInfo.LastLogonDateTime = DateTime.Now;

                _ssoAccountsInfoRepository.Save(CREDENTIALS_INFO_FILE_NAME, _ssoAccountsInfoList);
                _logger.LogInformation("Successfully updated LastLogonDateTime");
            }
        }

        public void Save(Fido2Credential fido2Credential, string accountId)
        {
            var accountInfo = new SSOAccountInfo
            {
                Id = accountId,
                ServerUrl = fido2Credential.RpId,
                DisplayUserName = fido2Credential.DisplayName,
                CreatedDateTime = DateTime.Now,
                IsFido2Based = true
            };

            // The caller's credential object gets the account id, and its file is written before
            // the list is read. If the list read then fails, the credential file remains saved
            // without a list entry.
            fido2Credential.Id = accountInfo.Id;
            _fido2CredentialsRepository.Save(fido2Credential.Id, fido2Credential);

            // The return value is discarded. The call is made only to fill the static field
            // checked next.
            GetFido2CredentialInfoList();
            // This is null only when the list file exists but could not be read.
            if (_ssoAccountsInfoList == null)
                throw new IOException("Unable to read list of credentials");
            _ssoAccountsInfoList.Add(accountInfo);
            _ssoAccountsInfoRepository.Save(CREDENTIALS_INFO_FILE_NAME, _ssoAccountsInfoList);

            _logger.LogInformation("Successfully saved new credential");
        }

        public List<SSOAccountInfo> GetFido2CredentialsInfo(Func<SSOAccountInfo, bool> filter = null)
        {
            var fido2CredentialInfoList = GetFido2CredentialInfoList();

            // With a filter, the caller gets a new list. Without one, it gets the shared cached
            // list itself, so changes to it change the cache.
            if (fido2CredentialInfoList != null && filter != null)
                fido2CredentialInfoList = fido2CredentialInfoList.Where(filter).ToList();

            return fido2CredentialInfoList;
        }

        public Fido2Credential GetFido2Credential(string id)
        {
            try
            {
                return _fido2CredentialsRepository.Read(id);
            }
            catch (IOException ex)
            {
                _logger.LogError(ex, "IOException when reading credential data");
                // Only IOException is turned into null; other exceptions propagate.
                return null;
            }
        }

        public void Delete(string id)
        {
            // A failure to remove the credential file is only logged, and the list entry is still
            // removed.
            DeleteCredential(id);

            var ssoAccountsInfoList = GetFido2CredentialInfoList();
            SSOAccountInfo accountToDelete = ssoAccountsInfoList.FirstOrDefault(c => c.Id == id);
            if (accountToDelete != null)
            {
                ssoAccountsInfoList.Remove(accountToDelete);
                _ssoAccountsInfoRepository.Save(CREDENTIALS_INFO_FILE_NAME, ssoAccountsInfoList);
            }
        }

        public void DeleteAll()
        {
            var ssoAccountsInfoList = GetFido2CredentialInfoList();
            // An IOException on any single credential file is logged and the loop continues. The
            // list file is then removed regardless.
            foreach (var item in ssoAccountsInfoList)
            {
                DeleteCredential(item.Id);
            }

            _ssoAccountsInfoRepository.Remove(CREDENTIALS_INFO_FILE_NAME);
            // Clearing keeps the cache non-null and empty, so later reads use it instead of
            // reloading from disk.
            _ssoAccountsInfoList?.Clear();

            _logger.LogInformation("Successfully deleted all credentials");
        }

        private bool DeleteCredential(string id)
        {
            try
            {
                _fido2CredentialsRepository.Remove(id);
                return true;
            }
            catch (IOException ex)
            {
                _logger.LogError(ex, "IOException when deleting credential data");
                return false;
            }
        }

        private List<SSOAccountInfo> GetFido2CredentialInfoList()
        {
            try
            {
                // Reads from disk only while the cache is null. A null read result becomes an
                // empty list, so the first Save creates the file.
                _ssoAccountsInfoList ??= _ssoAccountsInfoRepository.Read(CREDENTIALS_INFO_FILE_NAME) ?? new List<SSOAccountInfo>();
                return _ssoAccountsInfoList;
            }
            catch (IOException ex)
            {
                _logger.LogInformation("IOException when reading list of credentials: " + ex.Message);
                // A missing file starts an empty cache. An existing but unreadable file leaves the
                // cache null and returns a throwaway empty list, so the next call tries the read
                // again.
                if (!_ssoAccountsInfoRepository.Contains(CREDENTIALS_INFO_FILE_NAME))
                    _ssoAccountsInfoList ??= new List<SSOAccountInfo>();
                return _ssoAccountsInfoList ?? new List<SSOAccountInfo>();
            }
        }
    }
}
