/*
 * Pairs a display name with an AccountType; Equals compares only AccountType, so two models with
 * different names are equal.
 */
using System;

namespace CyneZa.Models
{
    public class AccountTypeModel : IEquatable<AccountTypeModel>
    {
        public string Name { get; set; }
        public AccountType AccountType { get; set; }

        public bool Equals(AccountTypeModel other)
        {
            if (other == null)
            {
                return false;
            }

            return other.AccountType == AccountType;
        }
    }
}
