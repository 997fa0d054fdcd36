using Security.Tests.Host;
using Xunit;

namespace Security.Tests.Jobs
{
    [Collection(PhoneCollection.Name)]
    public class StartTests
    {
        [Fact]
        public async Task Fresh_phone_shows_onboarding_then_the_registration_scanner_and_starts_there_again()
        {
            using var phone = await PhoneSession.StartAsync();
            await phone.WaitForAsync("== OnboardingPage");

            for (var slide = 2; slide <= 4; slide++)
                Assert.Contains($"(slide {slide} of 4)", await phone.RunAsync("tap Next"));
            Assert.Contains("== RegistrationScannerPage", await phone.RunAsync("tap Start"));

            // The database is brought up at process start, so the wipe on the onboarding start finds its tables.
            var logs = Directory.GetFiles(Path.Combine(phone.DataFolder, "Cache", "Logs"));
            Assert.NotEmpty(logs);
            Assert.DoesNotContain(logs, log => File.ReadAllText(log).Contains("no such table"));

            // Nothing is registered yet: started again, the app starts with onboarding.
            await phone.RestartAsync();
            await phone.WaitForAsync("== OnboardingPage");
        }
    }
}
