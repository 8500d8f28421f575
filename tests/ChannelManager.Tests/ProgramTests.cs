using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace ChannelManager.Tests
{
    public class ProgramTests
    {
        // Runs the built program as its callers do, in a new working folder that holds
        // property.json and log/, with standard input closed. Empty arguments are left out.
        static (int ExitCode, string Output, string Log) Run(params string[] args)
        {
            var folder = Directory.CreateTempSubdirectory().FullName;
            Directory.CreateDirectory(Path.Combine(folder, "log"));
            File.WriteAllText(Path.Combine(folder, "property.json"), "Room \"A\"");
            var start = new ProcessStartInfo("dotnet") { WorkingDirectory = folder, RedirectStandardInput = true, RedirectStandardOutput = true };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "satin-channel-manager.dll"));
            foreach (var arg in args) {
                if (arg != "") start.ArgumentList.Add(arg);
            }
            using (var program = Process.Start(start)) {
                program.StandardInput.Close();
                var output = program.StandardOutput.ReadToEnd();
                program.WaitForExit();
                var log = File.ReadAllText(Path.Combine(folder, "log", "email.txt"));
                Directory.Delete(folder, true);
                return (program.ExitCode, output, log);
            }
        }

        [Fact]
        public void MissingDataFileIsLoggedAndEndsWithExitCode1()
        {
            foreach (var (command, error) in new[] { ("", "Data file missing"), ("absent.json", "Could not find file") }) {
                var (exitCode, _, log) = Run(command == "" ? "" : "command=" + command, "process=1", "path=.");
                Assert.Equal(1, exitCode);
                Assert.Contains("satin-channel-manager.exe v", log);
                Assert.Contains("command=" + command + " path=. process=1", log);
                Assert.Contains(error, log);
            }
        }
    }
}
