using System.Reflection;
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

        [Fact]
        public void HardwareReportShowsRegistryValuesAndControllersWithNV()
        {
            string machine = Tool.Machine("MS-17K2", "E17K2IMS.50A",
                "NVIDIA Graphics A", "Basic Display Adapter", "nvidia graphics b");

            string output = Tool.Run(machine, "n", "flash.sh");

            Assert.Contains("Model Name : MS-17K2\r\n", output);
            Assert.Contains("Marketing Name : Test Laptop\r\n", output);
            Assert.Contains("VGA Name : NVIDIA Graphics A,nvidia graphics b\r\n", output);
            Assert.Contains("BIOS Version : E17K2IMS.50A\r\n", output);
            Assert.Contains("Flash Tool Version : " + AssemblyName.GetAssemblyName(Tool.Exe).Version + "\r\n", output);
        }

        [Fact]
        public void NoMatchingControllerAndNoWmiDataBothReportNoVgaAndGoOn()
        {
            foreach (string[] controllers in new[] { new[] { "Basic Display Adapter" }, null })
            {
                string output = Tool.Run(Tool.Machine("MS-17K2", "E17K2IMS.50A", controllers), "n", "flash.sh");

                Assert.Contains("VGA Name : There is no NVIDIA VGA existed!\r\n", output);
                Assert.Contains("Validation Passed!", output);
            }
        }
    }
}
