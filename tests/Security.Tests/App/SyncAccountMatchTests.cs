using CyneZa.Accounts;
using CyneZa.Models.Workstations;
using Xunit;

namespace Security.Tests.App
{
    public class SyncAccountMatchTests
    {
        private static readonly PasswordBasedWsCredentialsModel DomainBob = new() { Id = "a", Type = AccountType.Domain, Domain = "CORP", UserName = "bob" };
        private static readonly PasswordBasedWsCredentialsModel LocalBob = new() { Id = "b", Type = AccountType.Local, UserName = "bob" };
        private static readonly PasswordBasedWsCredentialsModel OtherDomainBob = new() { Id = "c", Type = AccountType.Domain, Domain = "OTHER", UserName = "bob" };
        private static readonly PasswordBasedWsCredentialsModel LinkedAlice = new() { Id = "d", Type = AccountType.Domain, Domain = "CORP", UserName = "alice", ServerAccountId = "S-1" };

        // As the server-task sync calls it: a server account id, then the (type, domain, login) of the pushed login.
        private static string Find(string serverAccountId, AccountType type, string domain, string login)
        {
            var (matches, by) = SyncAccountMatcher.Find(new[] { DomainBob, LocalBob, OtherDomainBob, LinkedAlice }, serverAccountId,
                a => a.ServerAccountId, a => PasswordBasedAccountIdentity.IsSame(a.Type, a.Domain, a.UserName, type, domain, login));
            return $"{string.Concat(matches.Select(a => a.Id))} by {by}";
        }

        [Fact]
        public void SyncMatchesByServerAccountIdFirstThenBySameTypeDomainAndUser()
        {
            Assert.Equal("d by ServerAccountId", Find("s-1", AccountType.Domain, "CORP", @"CORP\bob"));
            // Domain logins match on the name without prefix and without '@host', the domain ignoring case.
            Assert.Equal("a by Identity", Find("S-9", AccountType.Domain, "corp", @"CORP\Bob@corp.example"));
            Assert.Equal("b by Identity", Find(null, AccountType.Local, null, "bob"));
            Assert.Equal(" by None", Find("", AccountType.Microsoft, null, "bob"));
        }
    }
}
