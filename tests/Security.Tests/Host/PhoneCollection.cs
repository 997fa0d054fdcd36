using Xunit;

namespace Security.Tests.Host
{
    /// <summary>
    /// Tests that start the phone host or the server stand-in: they run one at a time and apart from the other tests
    /// (the server's certificate folder, port 443 and the machine's cores are shared). Mark such classes [Collection(PhoneCollection.Name)].
    /// </summary>
    [CollectionDefinition(Name, DisableParallelization = true)]
    public sealed class PhoneCollection
    {
        public const string Name = "Phone";
    }
}
