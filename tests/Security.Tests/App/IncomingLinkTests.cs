using CyneZa.Links;
using Microsoft.Extensions.Time.Testing;
using Xunit;

namespace Security.Tests.App
{
    public class IncomingLinkTests
    {
        [Fact]
        public void LinkIsTakenOnceARedeliveryIsIgnoredForAWhileAndAStaleLinkIsDropped()
        {
            var time = new FakeTimeProvider();
            var store = new IncomingLinkStore(time);
            var raised = new List<string>();
            store.LinkStored += (_, url) => raised.Add(url);

            store.Store("cyneza://open?action=u&wid=w1");
            Assert.True(store.TryTake(out var taken));
            Assert.Equal("cyneza://open?action=u&wid=w1", taken);
            Assert.False(store.TryTake(out _));

            // The same link delivered again right after it was taken is not acted on twice.
            time.Advance(TimeSpan.FromSeconds(1));
            store.Store("cyneza://open?action=u&wid=w1");
            Assert.False(store.HasPendingLink());
            time.Advance(TimeSpan.FromSeconds(2));
            store.Store("cyneza://open?action=u&wid=w1");
            Assert.True(store.HasPendingLink());

            // A link left waiting past its lifetime is not acted on.
            time.Advance(IncomingLinkStore.LinkLifetime + TimeSpan.FromSeconds(1));
            Assert.False(store.TryTake(out _));
            Assert.Equal(2, raised.Count);
        }
    }
}
