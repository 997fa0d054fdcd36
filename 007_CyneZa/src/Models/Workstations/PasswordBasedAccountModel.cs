/*
 * Holds a workstation account's type, domain and password, and derives two shortened forms of
 * UserName from it: a login for display and a legacy name with any '@' suffix removed.
 */
using System;

namespace CyneZa.Models.Workstations
{
    [Obsolete("This model is deprecated and will be removed in future versions. Use PasswordBasedWsCredentialsModel instead.")]
    public class PasswordBasedAccountModel : WorkstationAccountBaseModel
    {
        public override string DisplayLogin
        {
            get
            {
                if (Type == AccountType.Domain && !UserName.Contains('@'))
                {
                    return UserName;
                }

                var split = UserName.Split('\\');
                if (split.Length > 1)
                {
                    return split[1];
                }
                else
                {
                    return UserName;
                }
            }
        }

        public AccountType Type { get; set; }

        public string Domain { get; set; }

        public string Password { get; set; }

        public string GetUserNameInLegacyFormat()
        {
            // Domain accounts keep only the text before the first '@': "user@dom" gives "user",
            // and a name without '@' comes back whole because Split then yields one element.
            if(Type == AccountType.Domain)
            {
                var split = UserName.Split('@');
                return split[0];
            }
            else
            {
                return UserName;
            }
        }
    }
}
