/*
 * Console front end that reads the board model, marketing name and BIOS version from the Windows
 * registry and lists matching video controllers through WMI. It prints them, then runs a flash
 * package only for approved model and BIOS combinations. Main drives everything in one pass:
 * registry reads and the WMI query feed the printed summary, and InSupportList gates a y/n prompt.
 * CreateFlashParameter builds the start info from the first argument, and RunExecutable launches
 * it and hands back its process ID. Main then polls GetProcByID until that ID is gone.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using Microsoft.Win32;


namespace BelsaDex
{
    class Program
    {
        /// <summary>
        /// Expects args[0] to be the package file name and any further arguments to be passed
        /// through to it; with no arguments it asks for the batch launcher and exits after a key
        /// press. The outer catch prints any unhandled exception instead of letting the process
        /// crash.
        /// </summary>
        static void Main(string[] args)
        {
            try
            {
                string sRomName = "";
                string sArgs = "";


                //Check the input parameters
                if (args.Length == 0)
                {
                    Console.Write("Please use bat file to execute this tool.\n" + "Press any key to leave.\n");
                    Console.ReadKey();
                    return;
                }

                //Build Parameters
                sRomName = args[0];

                // Remaining arguments are joined with single spaces, e.g. {"pkg.exe", "-a", "-b"}
                // gives "-a -b"; the Trim removes the trailing space left by the loop.
                for (int i = 1; i < args.Length; i++)
                {
                    sArgs = sArgs + args[i] + " ";
                }

                sArgs = sArgs.Trim();


                //Get Hardware and Tool information

                string path = "HARDWARE\\DESCRIPTION\\System\\BIOS";

                // ReadRegistry yields "ERROR" if the BIOS key cannot be opened and an empty string
                // if a value is absent; neither matches a listed model, so validation then fails.
                string sModel = ReadRegistry("LM", path, "BaseBoardProduct");

                string sMarketingName = ReadRegistry("LM", path, "SystemProductName");

                string sBIOS = ReadRegistry("LM", path, "BIOSVersion");

                string sToolVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();

                string sVGA = GetTargetVGAName();

                //Print All of the Information

                Console.Write("********************************************************************\n");
                Console.Write("Hardware Information\n");
                Console.Write("Model Name : " + sModel + "\n");
                Console.Write("Marketing Name : " + sMarketingName + "\n");
                Console.Write("VGA Name : " + sVGA + "\n");
                Console.Write("BIOS Version : " + sBIOS + "\n");
                Console.Write("Flash Tool Version : " + sToolVersion + "\n");
                Console.Write("********************************************************************\n\n");

                // Only an exact model string match with a high enough BIOS revision reaches the
                // prompt; only the Y key continues, and every other key returns without launching
                // anything.
                if (InSupportList(sModel, sBIOS))
                {
                    Console.Write("Validation Passed!\n" + "Press 'y' to start VBIOS flashing or any other key to abort.\n");
                    if (Console.ReadKey().Key == ConsoleKey.Y)
                    {
                        Console.Write("\n\n");
                    }
                    else
                    {
                        Console.Write("\n\n");
                        return;
                    }
                }
                else
                {
                    Console.Write("Your model or BIOS version is not in our support list!\n");
                    Console.Write("Please press any key to exit\n");
                    Console.ReadKey();
                    return;
                }

                // Stays -1 unless RunExecutable actually starts a process.
                int processID = -1;

                //Set Filename
                ProcessStartInfo psiParameter = CreateFlashParameter(sRomName, sArgs);
                // A null start info means building it threw, and the flash step is skipped, but
                // the closing "Press any key" prompt still runs.
                if (psiParameter != null)
                {
                    try
                    {
                        //Run EXE
                        RunExecutable(psiParameter, out processID);

                        //Wait Finish
                        Boolean IsRunning = false;
                        // Polls the full process list repeatedly with no delay until no process
                        // has the launched ID. If RunExecutable left the ID at -1, no process
                        // matches and the loop ends on its first pass.
                        do
                        {
                            IsRunning = GetProcByID(processID) != null;
                        }
                        while (IsRunning == true);

                        Console.Write("Flash Finished!\n\n");
                    }
                    catch (System.ComponentModel.Win32Exception)
                    {
                        // Reached when RunExecutable rethrows a Win32Exception from Process.Start,
                        // so that start failure is reported as an abort rather than a finish.
                        Console.Write("Flash abort!\n\n");
                    }
                }

                Console.WriteLine("Press any key to leave ...\n");
                Console.ReadKey();
            }
            catch (Exception exp)
            {
                Console.WriteLine(exp.ToString());
            }
        }

        /// <summary>
        /// Returns the Name of every video controller whose name contains "NV", comma-separated,
        /// e.g. two matches give "A,B" after the trailing comma is trimmed. Returns a fixed message
        /// when nothing matches or the WMI query throws a ManagementException.
        /// </summary>
        private static string GetTargetVGAName()
        {
            try
            {
                System.Management.ManagementObjectSearcher searcher =
                new System.Management.ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_VideoController  where Name like '%NV%'");

                // Get() is called here and again in the foreach, so the query runs twice; the
                // count check only chooses between the joined names and the fallback text.
                if (searcher.Get().Count > 0)
                {
                    string sVGAName = "";
                    foreach (System.Management.ManagementObject service in searcher.Get())
                    {
                        sVGAName = sVGAName + service["Name"].ToString() + ",";
                    }

                    sVGAName = sVGAName.TrimEnd(',');

                    return sVGAName;
                }
                else
                {
                    return "There is no NVIDIA VGA existed!";
                }
            }
            catch (System.Management.ManagementException)
            {
                return "There is no NVIDIA VGA existed!";
            }
        }


        /// <summary>
        /// Takes a fresh snapshot of all processes and returns the first with the given ID, or
        /// null. Any exception also yields null, which Main's wait loop treats as the process
        /// having exited.
        /// </summary>
        public static Process GetProcByID(int id)
        {
            try
            {
                return Process.GetProcesses()
                          .FirstOrDefault(pr => pr.Id == id);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Builds start info for a fixed relative tool path with the given arguments. Relative
        /// paths resolve against the current working directory, which is why the tool is meant to
        /// be started from its batch file.
        /// </summary>
        private static ProcessStartInfo CreateFlashParameter(string sArgs)
        {
            try
            {
                string exePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

                string targetRom = @".\nvflash\nvflash.exe";

                //Create nvflash parameter

                ProcessStartInfo processStartInfo = new ProcessStartInfo()
                {
                    FileName = targetRom,
                    Arguments = sArgs
                };

                return processStartInfo;
            }
            catch (Exception)
            {
                return null;
            }
        }


        /// <summary>
        /// Builds start info for the package named by the caller under the relative Lib_SWPM
        /// folder, e.g. "pkg.exe" becomes ".\Lib_SWPM\pkg.exe". Nothing is checked here;
        /// RunExecutable tests whether the file exists.
        /// </summary>
        private static ProcessStartInfo CreateFlashParameter(string sToolandRomPackage, string sArgs)
        {
            try
            {
                string exePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

                string targetRom = @".\Lib_SWPM\" + sToolandRomPackage;

                //Create flash tool parameter

                ProcessStartInfo processStartInfo = new ProcessStartInfo()
                {
                    FileName = targetRom,
                    Arguments = sArgs
                };

                return processStartInfo;
            }
            catch (Exception)
            {
                return null;
            }
        }


        /// <summary>
        /// Starts the process without waiting and returns its ID through processID. If the file is
        /// missing it prints an abort message, waits for a key and ends the whole program with exit
        /// code 0, so Main never resumes.
        /// </summary>
        private static void RunExecutable(ProcessStartInfo processStartInfo, out int processID)
        {
            processID = -1;

            try
            {
                if (File.Exists(processStartInfo.FileName))
                {
                    Process process = new Process();
                    process.StartInfo = processStartInfo;
                    process.Start();

                    processID = process.Id;

                    Console.Write("Flash tool is running!\n\n");
                }
                else
                {
                    Console.WriteLine("Can't find flash tool!\n");
                    Console.WriteLine("Flash abort!\n");
                    Console.ReadKey();
                    Environment.Exit(0);
                }
            }
            catch (System.ComponentModel.Win32Exception e)
            {
                // Win32Exception is rethrown so Main's handler can print "Flash abort!"; any other
                // exception is only printed here, leaving processID at -1.
                throw e;
            }
            catch (Exception exp)
            {
                Console.WriteLine("RunExecutable Exception : " + exp.ToString());
            }
        }


        /// <summary>
        /// The BIOS string is upper-cased and the model's prefix removed, leaving a hex revision
        /// whose first digit selects a branch with its own minimum. For example, "E16V3IMS.10A"
        /// leaves "10A" = 0x10A = 266, which is at least 0x105 = 261, so it passes; "E16V3IMS.104"
        /// (260) fails. A suffix that is not hex, an empty remainder, or "ERROR" throws and is
        /// caught, returning false. Each branch compares against the minimum for its own leading
        /// digit, so a "3xx" revision is never checked against the "1xx" minimum.
        /// </summary>
        private static bool InSupportList(string sModel, string sBIOS)
        {
            try
            {
                int BIOSVersion = 0;

                if (sModel == "MS-16V3")
                {
                    // Upper-casing first makes the prefix match regardless of the case stored in
                    // the registry, because Replace is case-sensitive.
                    string VersionCode = sBIOS.ToUpper().Replace("E16V3IMS.", "");

                    string VersionCode1 = VersionCode.Substring(0, 1);

                    // The whole remainder is parsed as hex, so "10A" compares as 266 and not as a
                    // decimal or as a string.
                    BIOSVersion = Convert.ToInt32(VersionCode, 16);

                    if (VersionCode1 == "1")
                    {
                        if (BIOSVersion >= Convert.ToInt32("105", 16))
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else if (VersionCode1 == "3")
                    {
                        if (BIOSVersion >= Convert.ToInt32("302", 16))
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else if (sModel == "MS-1542")
                {
                    string VersionCode = sBIOS.ToUpper().Replace("E1542IMS.", "");

                    string VersionCode1 = VersionCode.Substring(0, 1);

                    BIOSVersion = Convert.ToInt32(VersionCode, 16);

                    if (VersionCode1 == "1")
                    {
                        if (BIOSVersion >= Convert.ToInt32("106", 16))
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else if (VersionCode1 == "3")
                    {
                        if (BIOSVersion >= Convert.ToInt32("306", 16))
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else if (sModel == "MS-17K2")
                {
                    string VersionCode = sBIOS.ToUpper().Replace("E17K2IMS.", "");

                    string VersionCode1 = VersionCode.Substring(0, 1);

                    BIOSVersion = Convert.ToInt32(VersionCode, 16);

                    if (VersionCode1 == "1")
                    {
                        if (BIOSVersion >= Convert.ToInt32("108", 16))
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else if (VersionCode1 == "3")
                    {
                        if (BIOSVersion >= Convert.ToInt32("308", 16))
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else if (VersionCode1 == "5")
                    {
                        if (BIOSVersion >= Convert.ToInt32("501", 16))
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else if (sModel == "MS-16W2")
                {
                    string VersionCode = sBIOS.ToUpper().Replace("E16W2IMS.", "");

                    string VersionCode1 = VersionCode.Substring(0, 1);

                    BIOSVersion = Convert.ToInt32(VersionCode, 16);

                    // For this model only revisions with leading digit 1, from 0x101 upward, are
                    // accepted.
                    if (VersionCode1 == "1")
                    {
                        if (BIOSVersion >= Convert.ToInt32("101", 16))
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the file version string from the file's version resource, or an empty string if
        /// reading it throws, for example when the path does not exist.
        /// </summary>
        private static string GetFileVersion(string pathToExe)
        {
            try
            {
                var info = FileVersionInfo.GetVersionInfo(pathToExe);
                return info.FileVersion;
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// "LM" maps to HKEY_LOCAL_MACHINE and "CU" to HKEY_CURRENT_USER; any other root, or a key
        /// that cannot be opened, returns "ERROR". An existing key with a missing value returns an
        /// empty string, so callers can tell an absent key from an absent value.
        /// </summary>
        private static string ReadRegistry(string sRoot, string sKeyName, string sValueName)
        {
            string sRegValue = "";

            try
            {
                RegistryKey keyRoot = null;

                switch (sRoot)
                {
                    case "LM":
                        {
                            keyRoot = Registry.LocalMachine.OpenSubKey(sKeyName);
                            break;
                        }
                    case "CU":
                        {
                            keyRoot = Registry.CurrentUser.OpenSubKey(sKeyName);
                            break;
                        }
                    default:
                        break;
                }


                if (keyRoot != null)
                {

                    Object o = keyRoot.GetValue(sValueName);
                    // The key is closed right after the read, before the value is converted, so it
                    // is not left open on the normal path.
                    keyRoot.Close();

                    if (o != null)
                    {
                        // ToString is used because registry values may be strings or other types,
                        // e.g. multi-string or binary data, which do not print their contents this
                        // way.
                        sRegValue = o.ToString();

                    }
                }
                else
                {
                    sRegValue = "ERROR";
                }
            }
            catch (Exception)
            {
                sRegValue = "ERROR";
            }

            return sRegValue;
        }

    }
}
