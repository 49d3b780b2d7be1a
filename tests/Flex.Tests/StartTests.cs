using Xunit;

namespace Quaronix.Flex.Tests
{
    public class StartTests
    {
        [Fact]
        public void Placeholder()
        {
            Assert.NotNull(typeof(DesktopApp));
        }
    }
}
