using System.Diagnostics;

namespace BelsaDex.Tests
{
    // Runs the built BelsaDex.exe under Mono as a user does: inside `script`, so that
    // Console.ReadKey has a terminal, with the keys typed into that terminal.
    static class Tool
    {
        static readonly string Exe = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory,
            "..", "..", "..", "..", "..", "src", "bin", "Debug", "net48", "BelsaDex.exe"));

        public static string Run(string folder, string keys, string args, IDictionary<string, string> environment = null)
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
            foreach (KeyValuePair<string, string> variable in environment ?? new Dictionary<string, string>())
            {
                startInfo.Environment[variable.Key] = variable.Value;
            }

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
