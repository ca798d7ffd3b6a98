/*
 * Runs the external MqAccounts.exe for one rule on a thread-pool thread, and the task completes
 * once that process exits; start failures are logged and rethrown.
 */
using MqUtilsNET;
using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace GSuiteImporter
{
    public class ImportTool
    {
        /// <summary>
        /// Fixed install location; the tool must exist there or Process.Start throws, and the error
        /// is logged and handed to the caller.
        /// </summary>
        private const string _path = @"C:\Program Files (x86)\Vector\ConnectTools\";
        private const string _fileName = "MqAccounts.exe";

        public async Task Run(string ruleID)
        {
            try
            {
                await Task.Run(() =>
                {
                    ProcessStartInfo pi = new ProcessStartInfo();
                    pi.CreateNoWindow = false;
                    pi.UseShellExecute = false;
                    pi.FileName = _path + _fileName;
                    pi.WindowStyle = ProcessWindowStyle.Hidden;
                    // Quotes are removed and trailing backslashes trimmed so the rule stays a
                    // single quoted argument. A rule of a"b\ gives /RuleID "ab", and null gives
                    // /RuleID "".
                    pi.Arguments = "/RuleID \"" + (ruleID ?? string.Empty).Replace("\"", string.Empty).TrimEnd('\\') + "\"";
                    using (Process process = Process.Start(pi))
                    {
                        // Completion only means the process ended; its exit code is not read.
                        process.WaitForExit();
                    }
                });

            }
            catch (Exception ex)
            {
                MqEventLog.LogError(ex.Message);
                throw;
            }
        }

    }
}
