using LogicBase.Core.Data;
using Xunit;

namespace Enterprise.Tests
{
    public class SmokeTests
    {
        [Fact]
        public void LoaderBindsVariables()
        {
            IData data = new DataHolder();
            data["x"] = "y";
            Assert.Equal("y", data["x"]);
        }
    }
}
