/*
 * Runs the built program as a child process and checks its exit code, printed output and log, with
 * one server process shared by the whole class through the fixture. Each run gets a fresh
 * temporary folder that holds the data file and an empty log folder, and the folder is deleted
 * after the run. Every successful run is then matched to the next line the server printed. So each
 * run must post exactly once, or later tests would read another run's line.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace ChannelManager.Tests
{
    public class ProgramTests : IClassFixture<StubServer>
    {
        // The data file's text, and the JSON that the program makes of it.
        const string Data = "Room \"A\"";
        /// <summary>
        /// Data written as a JSON string value under fileData, with each quote escaped: Room "A"
        /// becomes {"fileData":"Room \"A\""}.
        /// </summary>
        const string Wrapped = "{\"fileData\":\"Room \\\"A\\\"\"}";
        private readonly StubServer stub;

        public ProgramTests(StubServer stub)
        {
            this.stub = stub;
        }

        // Runs the built program as its callers do, in a new working folder that holds
        // property.json and log/, with standard input closed. Empty arguments are left out.
        static (int ExitCode, string Output, string Log) Run(params string[] args)
        {
            var folder = Directory.CreateTempSubdirectory().FullName;
            Directory.CreateDirectory(Path.Combine(folder, "log"));
            File.WriteAllText(Path.Combine(folder, "property.json"), Data);
            // Standard input is redirected only so it can be closed, which makes any read from it
            // end at once.
            var start = new ProcessStartInfo("dotnet") { WorkingDirectory = folder, RedirectStandardInput = true, RedirectStandardOutput = true };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "satin-channel-manager.dll"));
            foreach (var arg in args) {
                if (arg != "") start.ArgumentList.Add(arg);
            }
            using (var program = Process.Start(start)) {
                program.StandardInput.Close();
                // Output is read to the end before WaitForExit, so a full pipe cannot block the
                // child while the test waits.
                var output = program.StandardOutput.ReadToEnd();
                program.WaitForExit();
                // A run that writes no email.txt fails the test here.
                var log = File.ReadAllText(Path.Combine(folder, "log", "email.txt"));
                Directory.Delete(folder, true);
                return (program.ExitCode, output, log);
            }
        }

        [Fact]
        public void MissingDataFileIsLoggedAndEndsWithExitCode1()
        {
            // Two cases: no command argument at all, because Run drops the empty string, and a
            // named file that does not exist.
            foreach (var (command, error) in new[] { ("", "Data file missing"), ("absent.json", "Could not find file") }) {
                var (exitCode, _, log) = Run(command == "" ? "" : "command=" + command, "process=1", "path=.");
                Assert.Equal(1, exitCode);
                Assert.Contains("satin-channel-manager.exe v", log);
                // The log is expected to list path before process, unlike the order the arguments
                // are passed in.
                Assert.Contains("command=" + command + " path=. process=1", log);
                Assert.Contains(error, log);
            }
        }

        /// <summary>
        /// Processes 1 and 5 post to /property. An unknown or missing process prints Invalid Option
        /// and still posts there. Process 4 prints the wrapped JSON before the answer.
        /// </summary>
        [Theory]
        [InlineData("process=1", "/property", "{\"path\":\"/property\",\"count\":")]
        [InlineData("process=2", "/roomType", "Set up")]
        [InlineData("process=3", "/rate", "Set up")]
        [InlineData("process=5", "/property", "{\"path\":\"/property\",\"count\":")]
        [InlineData("process=4", "/availability", Wrapped + "\n{\"path\":\"/availability\",\"count\":")]
        [InlineData("process=9", "/property", "Invalid Option\n{\"path\":\"/property\",\"count\":")]
        [InlineData("", "/property", "Invalid Option\n{\"path\":\"/property\",\"count\":")]
        public void PostsTheWrappedDataFile(string process, string path, string printed)
        {
            var (exitCode, output, _) = Run("command=property.json", process, "path=.");
            Assert.Equal(0, exitCode);
            Assert.Contains(printed, output);
            // TryTake removes this run's line, waiting up to 5 seconds, so the next test sees only
            // its own.
            Assert.True(stub.Lines.TryTake(out var line, 5000));
            Assert.Equal("POST " + path + " " + Wrapped, line);
        }
    }
}
