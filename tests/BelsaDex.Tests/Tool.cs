using System.Diagnostics;

// The tests run the tool under Mono inside `script`, as on this project's Linux machines.
[assembly: System.Runtime.Versioning.SupportedOSPlatform("linux")]

namespace BelsaDex.Tests
{
    // Runs the built BelsaDex.exe under Mono as a user does: inside `script`, so that
    // Console.ReadKey has a terminal, with the keys typed into that terminal.
    static class Tool
    {
        static readonly string Root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..", ".."));

        public static readonly string Exe = Path.Combine(Root, "src", "bin", "Debug", "net48", "BelsaDex.exe");

        // A temporary folder that stands for one laptop: the BIOS registry key (none where model
        // is null), the video controllers that WMI lists (no WMI data where controllers is null)
        // and Lib_SWPM/flash.sh, the stand-in package that prints its arguments.
        public static string Machine(string model, string bios, params string[] controllers)
        {
            string folder = Directory.CreateTempSubdirectory("belsadex").FullName;
            if (model != null)
            {
                string key = Directory.CreateDirectory(Path.Combine(folder, "registry", "LocalMachine",
                    "hardware", "description", "system", "bios")).FullName;
                File.WriteAllText(Path.Combine(key, "values.xml"), "<values>"
                    + "<value name=\"BaseBoardProduct\" type=\"string\">" + model + "</value>"
                    + "<value name=\"SystemProductName\" type=\"string\">Test Laptop</value>"
                    + "<value name=\"BIOSVersion\" type=\"string\">" + bios + "</value></values>");
            }
            if (controllers != null)
            {
                Directory.CreateDirectory(Path.Combine(folder, "wmi"));
                File.WriteAllLines(Path.Combine(folder, "wmi", "Win32_VideoController.txt"), controllers);
            }
            Directory.CreateDirectory(Path.Combine(folder, "Lib_SWPM"));
            File.Copy(Path.Combine(Root, "stubs", "machine", "Lib_SWPM", "flash.sh"), Path.Combine(folder, "Lib_SWPM", "flash.sh"));
            return folder;
        }

        public static string Run(string folder, string keys, string args)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo("script")
            {
                WorkingDirectory = folder,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            startInfo.ArgumentList.Add("-qec");
            startInfo.ArgumentList.Add("mono '" + Exe + "' " + args);
            startInfo.ArgumentList.Add("/dev/null");
            startInfo.Environment["MONO_IOMAP"] = "all";
            startInfo.Environment["MONO_REGISTRY_PATH"] = Path.Combine(folder, "registry");
            startInfo.Environment["WMI_STUB_PATH"] = Path.Combine(folder, "wmi");

            using (Process process = Process.Start(startInfo))
            {
                Task<string> output = process.StandardOutput.ReadToEndAsync();
                process.StandardInput.Write(keys);
                process.StandardInput.Flush();
                if (!process.WaitForExit(30000))
                {
                    process.Kill(true);
                    throw new TimeoutException("BelsaDex did not end; it printed:\n" + output.Result);
                }
                return output.Result;
            }
        }
    }
}
