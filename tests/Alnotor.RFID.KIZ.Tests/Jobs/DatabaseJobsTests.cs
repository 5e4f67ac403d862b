using System.Linq;
using Alnotor.RFID.KIZ.DB;
using Alnotor.RFID.KIZ.Tests.Harness;
using Xunit;

namespace Alnotor.RFID.KIZ.Tests.Jobs
{
    public class DatabaseJobsTests
    {
        [Fact]
        public void LoadAllCreatesTheDatabaseAndFillsTheReferenceLists()
        {
            var kernel = new TestKernel();
            Assert.True(kernel.Database.IsLoaded);
            Assert.NotEmpty(kernel.Database.Colors);
        }
    }
}
