/*
 * Installs, tests and removes a local print queue that sends jobs to a remote IPP endpoint, by
 * running macOS command-line tools. Every operation goes through ExecuteCommand, which launches an
 * NSTask and returns the captured stdout, or stderr when asked. Installation needs a fixed order:
 * CreatePPDFile writes a generated PPD to a temp path, then SetupAirPrintPrinterTask passes that
 * same path to lpadmin, then TestPrintPage sends a bundled PDF to the new queue. Each public
 * method catches exceptions, logs the message and returns a string. For the setup, test and
 * removal steps an empty string means success, and any other text is an error message or tool
 * output.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using Foundation;

namespace PrintOnTheGo
{
    public class RoamInstaller
    {
        /// <summary>
        /// Path of the ipp2ppd tool. CreatePPDFile runs it with a printer URI and the AirPrint.ppd
        /// base, and it prints a PPD for that printer on stdout.
        /// </summary>
        readonly String PPD_FILE = "/System/Library/Printers/Libraries/ipp2ppd";

        readonly String PROFILE_PLIST = "com.apple.SystemProfiler";

        readonly String airPrintPPDPath = "/System/Library/Frameworks/ApplicationServices.framework/Versions/A/Frameworks/PrintCore.framework/Versions/A/Resources/AirPrint.ppd";

        readonly String adminPortalURL = "https://www.roamprint.example";

        /// <summary>
        /// Computed once per instance. CreatePPDFile writes this file and SetupAirPrintPrinterTask
        /// hands it to lpadmin -P, so both calls must use the same instance, and in that order.
        /// </summary>
        readonly String tempPPDFile = Path.GetTempPath() + "Roam_Print.ppd";

        /// <summary>
        /// Default queue system name, used by setup, test print and removal whenever no queue name
        /// is passed.
        /// </summary>
        readonly String printerName = "HP_Roam_for_Business";

        readonly String printerDesc = "Send to IXVEVO Roam";

        /// <summary>
        /// Name and extension of the test page, looked up as a resource in the app's main bundle.
        /// </summary>
        readonly String testPrintName = "roam_test_page";

        readonly String testPrintType = "pdf";

        readonly String testPrintJobName = "Roam Setup Page.pdf";

        string _endpoint;
        /// <summary>
        /// Starts with an empty delegate, so it can be raised without a null check.
        /// </summary>
        public event EventHandler<EventArgs> TaskFailure = delegate { };

        public RoamInstaller(string endpoint = "")
        {
            // An empty endpoint makes TaskCreator build the URI from AirPrintProfile's address and
            // resource path instead.
            _endpoint = endpoint;
        }

        public string GetSystemModelName()
        {
            try
            {
                string cmd = "hw.model";
                var args = new[] { cmd };
                // Without -n, sysctl prints both name and value, so the returned text keeps the
                // "hw.model: " prefix and the trailing newline.
                return ExecuteCommand(path: "/usr/sbin/sysctl", args: args);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return string.Empty;
            }
        }

        public string GetHardwareModelPListEntry()
        {
            try
            {
                var args = new[] { "read", PROFILE_PLIST, "CPU Names" };
                var cmdResult = ExecuteCommand(path: "/usr/bin/defaults", args: args);
                // Takes the text between the first `= "` and the last `";`. For example, `"k" =
                // "Model X";` gives `Model X`. If either marker is missing, Substring gets a
                // negative length and throws, which is caught and returns an empty string.
                var from = cmdResult.IndexOf("= \"") + "= \"".Length;
                var to = cmdResult.LastIndexOf("\";");
                return cmdResult.Substring(from, to - from);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return string.Empty;
            }
        }

        public string CreatePPDFile()
        {
            try
            {
                // The first argument is the URI from buildIPPEndpoint, which rewrites the path to
                // /ipp/print/. The second is the PPD that ipp2ppd starts from.
                var args = new[] { TaskCreator.buildIPPEndpoint(_endpoint), airPrintPPDPath };
                var output = ExecuteCommand(path: PPD_FILE, args: args);
                // Empty output from the tool is the only failure detected here; the exit code is
                // never read.
                if (!string.IsNullOrEmpty(output))
                {
                    File.WriteAllText(tempPPDFile, output);
                }
                else
                {
                    return "Fail to generate PPD file";
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return e.Message;
            }
            // An empty string is the success signal that GetAirPrintPayload checks for.
            return string.Empty;
        }

        public string WhoAmI()
        {
            try
            {
                // whoami's output ends with a newline, which SetupAirPrintPrinterTask strips
                // before use.
                var args = new[] { "-c", "whoami" };
                return ExecuteCommand("/bin/bash", args: args);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return string.Empty;
            }
        }

        public string SetupAirPrintPrinterTask(string queueName = "", string queueSystemName = "")
        {
            var deviceName = string.IsNullOrEmpty(queueName) ? printerDesc : queueName;
            var systemName = string.IsNullOrEmpty(queueSystemName) ? printerName : queueSystemName;

            try
            {
                // Removes all whitespace, including the trailing newline, so the value can be used
                // directly in "allow:<user>".
                var username = Regex.Replace(WhoAmI(), @"\s+", "");
                if (!string.IsNullOrEmpty(username))
                {
                    // lpadmin reads -E before -p as "use encryption", and -E after -p as "enable
                    // the queue and accept jobs". -v uses buildIPPEndpoint1, which keeps the
                    // /ipp/print/printer/ path. -P must name the PPD already written by
                    // CreatePPDFile. -u allow limits the queue to the current user.
                    var args = new[] {
                        "-E",
                        "-p",
                        systemName,
                        "-D",
                        deviceName,
                        "-L",
                        adminPortalURL,
                        "-E",
                        "-v",
                        TaskCreator.buildIPPEndpoint1(_endpoint),
                        "-P",
                        tempPPDFile,
                        "-o",
                        "printer-is-shared=false",
                        "-u",
                        "allow:" + username,
                    };

                    var output = ExecuteCommand(path: "/usr/sbin/lpadmin", args: args);
                    // Any stdout text from lpadmin is returned and read by the caller as failure.
                    // Empty stdout counts as success.
                    if (!string.IsNullOrEmpty(output))
                    {
                        return output;
                    }
                }
                else
                {
                    return "Fail to generate Username";
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return e.Message;
            }
            return string.Empty;
        }

        public string TestPrintPage(string queueSystemName = "")
        {
            var systemName = string.IsNullOrEmpty(queueSystemName) ? printerName : queueSystemName;
            try
            {
                var dataPath = Foundation.NSBundle.MainBundle.PathForResource(testPrintName, testPrintType);
                // -E requests encryption, -d picks the queue and -t sets the job title.
                string[] args = { "-c", "-E", "-d", systemName, "-t", testPrintJobName, dataPath };
                // error: true returns stderr, so an empty result means lp reported no error.
                var output = ExecuteCommand(path: "/usr/bin/lp", args: args, error: true);
                return output;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return e.Message;
            }
        }

        public string RemoveInstalledPrinter(string queueName = "")
        {
            var deviceName = string.IsNullOrEmpty(queueName) ? printerName : queueName;
            try
            {
                // lpadmin -x deletes the named queue.
                string[] args = { "-x", deviceName };
                var output = ExecuteCommand(path: "/usr/sbin/lpadmin", args: args);
                if (!string.IsNullOrEmpty(output))
                {
                    return output;
                }

                return string.Empty;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return e.Message;
            }
        }


        /// <summary>
        /// Runs the program directly, not through a shell, unless path is a shell as in WhoAmI. The
        /// error flag chooses whether stderr or stdout is returned.
        /// </summary>
        public string ExecuteCommand(string path, string[] args, bool error = false)
        {
            NSPipe outputPipe = new NSPipe();
            NSPipe errorPipe = new NSPipe();

            var script = new NSTask
            {
                LaunchPath = path,
                Arguments = args,
                StandardOutput = outputPipe,
                StandardError = errorPipe
            };

            script.Launch();

            // Both pipes are drained while the child runs, stderr on another thread, so neither
            // pipe fills and blocks the child before it exits.
            var errorRead = System.Threading.Tasks.Task.Run(() => errorPipe.ReadHandle.ReadDataToEndOfFile().ToString());
            var output = outputPipe.ReadHandle.ReadDataToEndOfFile().ToString();
            var errormsg = errorRead.Result;
            // The exit status is never checked, so callers judge success only by the returned
            // text.
            script.WaitUntilExit();
            return error ? errormsg : output;
        }
    }
}
