using Xunit;

namespace BelsaDex.Tests
{
    public class ProgramTests
    {
        [Fact]
        public void NoArgumentsPrintsUsageAndEndsAfterAKey()
        {
            string output = Tool.Run(Path.GetTempPath(), "x", "");

            Assert.Contains("Please use bat file to execute this tool.", output);
            Assert.Contains("Press any key to leave.", output);
        }
    }
}
