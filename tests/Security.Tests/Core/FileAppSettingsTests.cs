using CyneZa.Settings;
using Xunit;

namespace Security.Tests.Core
{
    public class FileAppSettingsTests : IDisposable
    {
        private sealed class Legacy : ILegacySettingsSource
        {
            public Dictionary<string, string> Values = new();
            public int Reads, Removals;
            public IReadOnlyDictionary<string, string> ReadAppSettings() { Reads++; return Values; }
            public void RemoveAppSettings() => Removals++;
        }

        private readonly string _dir = Directory.CreateTempSubdirectory().FullName;
        private string Path => System.IO.Path.Combine(_dir, "settings", "app.json");

        public void Dispose() => Directory.Delete(_dir, true);

        [Fact]
        public void ValuesSurviveANewStoreOverTheSameFileAndNullRemoves()
        {
            var settings = new FileAppSettings(Path, new Legacy());
            settings.Set("flag", true);
            settings.Set("count", 42);
            settings.Set("ratio", 0.25);
            settings.Set("name", "bob");
            settings.Set<string>("name", null!);

            var reopened = new FileAppSettings(Path, new Legacy());
            Assert.True(reopened.Get("flag", false));
            Assert.Equal(42, reopened.Get("count", 0));
            Assert.Equal(0.25, reopened.Get("ratio", 0.0));
            Assert.False(reopened.ContainsKey("name"));
            // Text that does not parse as the asked type gives the default.
            Assert.Equal(7, reopened.Get("flag", 7));
        }

        [Fact]
        public void LegacyValuesAreImportedOnlyWhenNoFileExistsAndAnUnreadableFileIsNotOverwritten()
        {
            var legacy = new Legacy { Values = { ["home_tab"] = "accounts" } };
            Assert.Equal("accounts", new FileAppSettings(Path, legacy).Get("home_tab", ""));
            legacy.Values["home_tab"] = "scanner";
            Assert.Equal("accounts", new FileAppSettings(Path, legacy).Get("home_tab", ""));
            Assert.Equal(1, legacy.Reads);
            Assert.Equal(2, legacy.Removals);

            File.WriteAllText(Path, "null");
            var broken = new FileAppSettings(Path, legacy);
            Assert.False(broken.TryOpen(out var error));
            Assert.NotNull(error);
            Assert.Throws<SettingsUnreadableException>(() => broken.Clear());
            Assert.Equal("null", File.ReadAllText(Path));
        }
    }
}
