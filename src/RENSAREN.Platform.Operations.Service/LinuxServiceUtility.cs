/*
 * Runs shell commands to locate systemctl, list service units and issue systemctl verbs. Every
 * command goes through RunCommand, which starts bash with -c and collects output, error text and
 * exit code. RunSystemctl prefixes the systemctl path held in a static field and turns a non-zero
 * exit into an exception.
 */
using System.Diagnostics;

namespace RENSAREN.Platform.Operations.Service
{
    internal static class LinuxServiceUtility
    {
        private const string ASSUMED_SHELL = "/bin/bash";
        private const string LOCATE_SYSTEMCTL_COMMAND = "command -v systemctl";
        private const string LIST_SERVICES_ARGUMENTS = "list-units --type=service --all --no-legend --no-pager --plain";
        private const string SERVICE_UNIT_SUFFIX = ".service";

        private static string systemctl = "systemctl";

        /// <summary>
        /// If command -v fails or prints nothing, the bare name stays and bash resolves it through
        /// PATH on each call.
        /// </summary>
        public static void Initialize()
        {
            string located = RunCommand(LOCATE_SYSTEMCTL_COMMAND, out int exitCode, out _).Trim();
            if (exitCode == 0 && located.Length > 0)
            {
                systemctl = located;
            }
        }

        public static List<RawLinuxServiceInformation> GetServices()
        {
            List<RawLinuxServiceInformation> services = new List<RawLinuxServiceInformation>();

            foreach (string line in RunSystemctl(LIST_SERVICES_ARGUMENTS).Split('\n'))
            {
                // unit, load, active and sub state, then the description (which may be empty)
                string[] columns = line.Split((char[])null, 5, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                // A null separator splits on whitespace, and the limit of five keeps the
                // description's spaces: "cron.service loaded active running Regular background
                // daemon" gives five columns with description "Regular background daemon". Blank
                // lines and non-.service units fail this check and are skipped.
                if (columns.Length >= 4 && columns[0].EndsWith(SERVICE_UNIT_SUFFIX))
                {
                    services.Add(new RawLinuxServiceInformation
                    {
                        Name = columns[0],
                        LoadState = columns[1],
                        ActiveState = columns[2],
                        SubState = columns[3],
                        Description = columns.Length > 4 ? columns[4] : string.Empty,
                    });
                }
            }

            return services;
        }

        public static string RunSystemctl(string arguments)
        {
            string output = RunCommand($"{systemctl} {arguments}", out int exitCode, out string error);
            if (exitCode != 0)
            {
                throw new InvalidOperationException($"systemctl {arguments} failed: {error.Trim()}");
            }

            return output;
        }

        private static string RunCommand(string command, out int exitCode, out string error)
        {
            Process process = new Process();
            process.StartInfo = new ProcessStartInfo
            {
                FileName = ASSUMED_SHELL,
                Arguments = $"-c \"{command}\"",
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true
            };

            process.Start();
            // Standard error is read asynchronously while standard output is read to the end, so a
            // child filling the error pipe cannot stall while this side waits on output;
            // WaitForExit precedes ExitCode, which is only valid after exit.
            Task<string> errorReader = process.StandardError.ReadToEndAsync();
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            exitCode = process.ExitCode;
            error = errorReader.Result;

            return output;
        }
    }
}
