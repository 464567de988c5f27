using core.util;
using Xunit;

namespace tests
{
    public class SmokeTests
    {
        [Fact]
        public void FileUtilLoads() { Assert.NotNull(typeof(FileUtil)); }
    }
}
