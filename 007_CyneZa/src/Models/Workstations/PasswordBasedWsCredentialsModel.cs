/*
 * Workstation credentials holding a user name with domain, password and account type; it derives a
 * display login and a legacy-format user name from UserName, which must not be null.
 */
namespace CyneZa.Models.Workstations
{
  public  class PasswordBasedWsCredentialsModel : WsBaseCredentialsModel
    {
        public override string DisplayLogin 
        {
            get {
                if (Type == AccountType.Domain && !UserName.Contains('@'))
                {
                    return UserName;
                }
                var splitted = UserName.Split('\\');
                if (splitted.Length > 1)
                {
                    return splitted[1];
                }
                return UserName;
            }
        }

        public AccountType Type { get; set; }

        public string Domain { get; set; }

        public string Password { get; set; }

        public bool HasPassword { get; set; }

        /// <summary>
        /// Server-side identifier of the shared account; null when not matched
        /// against a shared record.
        /// </summary>
        public string ServerAccountId { get; set; }

        public string GetUserNameInLegacyFormat()
        {
            // Remove "@*" from the username for AccountType.Domain
            if (Type == AccountType.Domain)
            {
                var result = UserName.Split('@')[0];
                return result;
            }

            return UserName;
        }
    }
}
