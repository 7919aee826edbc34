using System.Diagnostics;

namespace BelsaDex.Tests
{
    // Runs the built BelsaDex.exe under Mono as a user does: inside `script`, so that
    // Console.ReadKey has a terminal, with the keys typed into that terminal.
    static class Tool
    {
        public static readonly string Exe = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory,
            "..", "..", "..", "..", "..", "src", "bin", "Debug", "net48", "BelsaDex.exe"));

        // A temporary folder that stands for one laptop: the BIOS registry key (none where model
        // is null) and the video controllers that WMI lists (no WMI data where controllers is null).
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
