/*
 * Pairs a Name with an AccountType. Equality compares AccountType only, so two models with
 * different names are equal, and a null argument gives false.
 */
using System;

namespace CyneZa.Models.Workstations
{
    public class AccountTypeModel : IEquatable<AccountTypeModel>
    {
        public string Name { get; set; }
        public AccountType AccountType { get; set; }

        public bool Equals(AccountTypeModel other)
        {
            if (other == null)
                return false;

            return other.AccountType == AccountType;
        }
    }
}
