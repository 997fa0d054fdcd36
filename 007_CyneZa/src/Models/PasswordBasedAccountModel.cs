/*
 * Password-based workstation account. Type is the Workstations.AccountType aliased above, not
 * CyneZa.Models.AccountType, and it decides how the login is shown and shortened.
 */
using System;
using AccountType = CyneZa.Models.Workstations.AccountType;

namespace CyneZa.Models
{
    public class PasswordBasedAccountModel : WorkstationAccountBaseModel
    {
        /// <summary>
        /// A domain user name without '@' is shown unchanged; otherwise the part after the first
        /// backslash is shown, e.g. a local "PC\alice" shows "alice".
        /// </summary>
        public override string DisplayLogin
        {
            get
            {
                if (Type == AccountType.Domain && !UserName.Contains('@'))
                {
                    return UserName;
                }

                string[] splittedUserName = UserName.Split('\\', StringSplitOptions.None);
                if (splittedUserName.Length > 1)
                {
                    return splittedUserName[1];
                }

                return UserName;
            }
        }

        public AccountType Type { get; set; }
        public string Domain { get; set; }
        public string Password { get; set; }

        /// <summary>
        /// Domain accounts drop everything from the first '@', so "bob@corp" becomes "bob"; other
        /// types return UserName as it is.
        /// </summary>
        public string GetUserNameInLegacyFormat()
        {
            if (Type == AccountType.Domain)
            {
                string userName = UserName.Split('@', StringSplitOptions.None)[0];
                return userName;
            }
            else
            {
                return UserName;
            }
        }
    }
}
