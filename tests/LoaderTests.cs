using Xunit;

namespace Tests
{
    public class LoaderTests
    {
        [Fact]
        public void ProtocolIsUmas()
        {
            Assert.Equal(new object[] { "MB_UMAS" }, new Host().Run("LoaderGetProtocolID"));
        }
    }
}
