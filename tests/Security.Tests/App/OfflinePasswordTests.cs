using System.Text;
using CyneZa.Infrastructure.Data;
using CyneZa.MasterKey;
using CyneZa.Services;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging.Abstractions;
using Security.Tests.MasterKey;
using Xunit;

namespace Security.Tests.App
{
    public class OfflinePasswordTests : IDisposable
    {
        private sealed class NoLegacy : ILegacyMasterKeyStore
        {
            public bool HasWrap() => false;
            public byte[] ReadStoredPin() => null;
            public byte[] Unwrap(ReadOnlySpan<byte> pin) => null;
            public void DeleteStoredPin() { }
            public void DeleteAll() { }
        }

        private sealed class Contexts(DbContextOptions<ApplicationContext> options) : IDbContextFactory<ApplicationContext>
        {
            public ApplicationContext CreateDbContext() => new(options);
        }

        private readonly SqliteConnection _db = new("Data Source=:memory:");

        public void Dispose() => _db.Dispose();

        private async Task<VscWsCredentialsService> OpenAsync()
        {
            // The PIN is encrypted under the master key the first PIN puts in memory.
            var hardware = new MasterKeyServiceTests.Hardware();
            var store = new MasterKeyServiceTests.Store();
            var counter = new MasterKeyServiceTests.Counter();
            var keys = new MasterKeyService(hardware, store, counter);
            var encryption = new EncryptionService(keys, new MasterKeyMigration(keys, store, new NoLegacy(), counter),
                hardware, store, null, NullLogger<EncryptionService>.Instance);
            Assert.Equal(HardwareOutcome.Success, await encryption.SetFirstPinAsync("1234"));

            _db.Open();
            var options = new DbContextOptionsBuilder<ApplicationContext>().UseSqlite(_db).Options;
            // The schema the app's migrations build.
            await using (var context = new ApplicationContext(options))
                await context.Database.MigrateAsync();
            return new VscWsCredentialsService(new Contexts(options), NullLogger<VscWsCredentialsService>.Instance);
        }

        [Fact]
        public async Task OfflinePasswordIsPrefixCodeAndHiddenCounterUntilTheCountIsUsedUp()
        {
            var service = await OpenAsync();
            var first = await service.CreateAndSaveVscCredentialsAsync("ws1", "PC", "vsc", "bob", "CORP", "corp.local", "0000", 'A', "https://s", true, "sso1");
            var second = await service.CreateAndSaveVscCredentialsAsync("ws1", "PC", "vsc", "ann", "CORP", "corp.local", "0000", 'B', "https://s", true, "sso1");
            var secret = Encoding.ASCII.GetBytes("12345678901234567890");

            Assert.Equal("", await service.GetOfflinePasswordAsync(first));

            await service.UpdateHotpSecret(first, secret, 6, 2);
            await service.UpdateHotpSecret(second, secret, 6, 1);

            // RFC 4226 codes 755224 and 287082 for counters 0 and 1, each followed by the code with
            // its first digit moved by the counter digit and the next code digit (7+0+5, 2+1+8).
            Assert.Equal("755224255224", await service.GetOfflinePasswordAsync(first));
            Assert.Equal("287082187082", await service.GetOfflinePasswordAsync(first));
            var usedUp = await Assert.ThrowsAnyAsync<Exception>(() => service.GetOfflinePasswordAsync(first));
            Assert.Equal("AllOfflinePasswordsIsUsedException", usedUp.GetType().Name);
            // Any offline id but 'A' leads the password.
            Assert.Equal("B755224255224", await service.GetOfflinePasswordAsync(second));
        }
    }
}
