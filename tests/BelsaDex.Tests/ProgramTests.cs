/*
 * Exercises the built tool end to end: each test builds a fresh temporary laptop folder with
 * Tool.Machine, runs the tool under Mono with typed keys and command-line arguments through
 * Tool.Run, and checks only the console text it printed. The first key decides the path: "n" stops
 * after the support check, while "y" starts Lib_SWPM/flash.sh, and any further key answers the
 * prompts that follow. Since every Machine call makes its own folder, the tests share no state.
 */
using System.Reflection;
using Xunit;

namespace BelsaDex.Tests
{
    public class ProgramTests
    {
        [Fact]
        public void NoArgumentsPrintsUsageAndEndsAfterAKey()
        {
            // With no arguments the tool prints usage and waits for a key, and "x" is that key, so
            // the run ends instead of hitting the 30 second timeout in Tool.Run.
            string output = Tool.Run(Path.GetTempPath(), "x", "");

            Assert.Contains("Please use bat file to execute this tool.", output);
            Assert.Contains("Press any key to leave.", output);
        }

        [Fact]
        public void HardwareReportShowsRegistryValuesAndControllersWithNV()
        {
            // The middle controller lacks NVIDIA and the last is lowercase, so the expected VGA
            // line keeps the first and last names, joined by a comma without a space in file
            // order, showing that the match ignores case.
            string machine = Tool.Machine("MS-17K2", "E17K2IMS.50A",
                "NVIDIA Graphics A", "Basic Display Adapter", "nvidia graphics b");

            string output = Tool.Run(machine, "n", "flash.sh");

            Assert.Contains("Model Name : MS-17K2\r\n", output);
            Assert.Contains("Marketing Name : Test Laptop\r\n", output);
            Assert.Contains("VGA Name : NVIDIA Graphics A,nvidia graphics b\r\n", output);
            Assert.Contains("BIOS Version : E17K2IMS.50A\r\n", output);
            // The expected version comes from the built exe's own assembly metadata, so the test
            // follows any version bump.
            Assert.Contains("Flash Tool Version : " + AssemblyName.GetAssemblyName(Tool.Exe).Version + "\r\n", output);
        }

        [Fact]
        public void NoMatchingControllerAndNoWmiDataBothReportNoVgaAndGoOn()
        {
            // A null list makes Machine write no wmi folder, so the stub throws
            // ManagementException; both cases must print the same fallback text and still pass
            // validation.
            foreach (string[] controllers in new[] { new[] { "Basic Display Adapter" }, null })
            {
                string output = Tool.Run(Tool.Machine("MS-17K2", "E17K2IMS.50A", controllers), "n", "flash.sh");

                Assert.Contains("VGA Name : There is no NVIDIA VGA existed!\r\n", output);
                Assert.Contains("Validation Passed!", output);
            }
        }

        /// <summary>
        /// Each passing row is a series minimum and the failing row beside it is just below, e.g.
        /// E17K2IMS.501 passes and .500 fails; MS-9999 fails even with a passing BIOS string, and a
        /// null model writes no registry key, shown as ERROR.
        /// </summary>
        [Theory]
        [InlineData("MS-16V3", "E16V3IMS.105", true)]
        [InlineData("MS-16V3", "E16V3IMS.104", false)]
        [InlineData("MS-16V3", "E16V3IMS.302", true)]
        [InlineData("MS-16V3", "E16V3IMS.301", false)]
        [InlineData("MS-1542", "E1542IMS.106", true)]
        [InlineData("MS-1542", "E1542IMS.105", false)]
        [InlineData("MS-1542", "E1542IMS.306", true)]
        [InlineData("MS-1542", "E1542IMS.305", false)]
        [InlineData("MS-17K2", "E17K2IMS.108", true)]
        [InlineData("MS-17K2", "E17K2IMS.107", false)]
        [InlineData("MS-17K2", "E17K2IMS.308", true)]
        [InlineData("MS-17K2", "E17K2IMS.307", false)]
        [InlineData("MS-17K2", "E17K2IMS.501", true)]
        [InlineData("MS-17K2", "E17K2IMS.500", false)]
        [InlineData("MS-16W2", "E16W2IMS.101", true)]
        [InlineData("MS-16W2", "E16W2IMS.100", false)]
        [InlineData("MS-17K2", "E17K2IMS.2FF", false)]
        [InlineData("MS-17K2", "E17K2IMS.5XZ", false)]
        [InlineData("MS-9999", "E17K2IMS.501", false)]
        [InlineData(null, null, false)]
        public void SupportCheckPassesAtEachSeriesMinimumAndRefusesTheRest(string model, string bios, bool passes)
        {
            string output = Tool.Run(Tool.Machine(model, bios), "n", "flash.sh");

            Assert.Contains("Model Name : " + (model ?? "ERROR") + "\r\n", output);
            Assert.Equal(passes, output.Contains("Validation Passed!"));
            Assert.Equal(!passes, output.Contains("Your model or BIOS version is not in our support list!"));
            // Every run here types "n", so the package never starts, even when validation passes.
            Assert.DoesNotContain("Flash package arguments:", output);
        }

        [Fact]
        public void AKeyOtherThanYEndsWithoutStartingThePackage()
        {
            string output = Tool.Run(Tool.Machine("MS-17K2", "E17K2IMS.50A"), "n", "flash.sh -a 1");

            Assert.Contains("Validation Passed!", output);
            Assert.DoesNotContain("Flash tool is running!", output);
            Assert.DoesNotContain("Flash package arguments:", output);
        }

        [Fact]
        public void YStartsThePackageWithTheArgumentsJoinedBySingleSpacesAndWaitsForIt()
        {
            // The script shell splits these arguments into -a, 1 and 'b c'; the expected four
            // bracketed words show the tool joins them with single spaces, so flash.sh receives b
            // and c apart.
            string output = Tool.Run(Tool.Machine("MS-17K2", "E17K2IMS.50A"), "yx", "flash.sh -a  1 'b c'");

            // Finished and the leave prompt must come after the package output, which shows the
            // tool waits for flash.sh to exit.
            int package = output.IndexOf("Flash package arguments: [-a] [1] [b] [c]\r\n");
            Assert.True(package >= 0, output);
            Assert.True(output.IndexOf("Flash Finished!") > package, output);
            Assert.True(output.IndexOf("Press any key to leave ...") > package, output);
        }

        [Fact]
        public void AMissingOrNotRunnablePackageAbortsTheFlash()
        {
            string machine = Tool.Machine("MS-17K2", "E17K2IMS.50A");

            string missing = Tool.Run(machine, "yx", "missing.sh");
            Assert.Contains("Can't find flash tool!", missing);
            Assert.Contains("Flash abort!", missing);

            // Removing the execute bits keeps the file present but not runnable, so the abort must
            // come before the package prints anything.
            File.SetUnixFileMode(Path.Combine(machine, "Lib_SWPM", "flash.sh"), UnixFileMode.UserRead | UnixFileMode.UserWrite);
            string notRunnable = Tool.Run(machine, "yx", "flash.sh");
            Assert.Contains("Flash abort!", notRunnable);
            Assert.DoesNotContain("Flash package arguments:", notRunnable);
        }
    }
}
