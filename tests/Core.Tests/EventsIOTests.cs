using Xunit;

namespace Core.Tests
{
    public class EventsIOTests
    {
        [Fact]
        public void Smoke() { Assert.True(true); }
    }
}
