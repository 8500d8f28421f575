/*
 * Launches the built server once for a test class and gathers each line it prints into a blocking
 * collection that tests take from. Dispose kills it.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;

namespace ChannelManager.Tests
{
    // Starts the built stand-in service (stubs/ChannelServer) once and keeps each line it prints.
    public class StubServer : IDisposable
    {
        public BlockingCollection<string> Lines { get; } = new BlockingCollection<string>();
        private readonly Process server;

        public StubServer()
        {
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "ChannelServer.dll"));
            server = Process.Start(start);
            // The handler is attached before reading starts, and a null Data marks the end of the
            // stream.
            server.OutputDataReceived += (sender, e) => { if (e.Data != null) Lines.Add(e.Data); };
            server.BeginOutputReadLine();
            // Its first line says that port 3000 answers.
            if (!Lines.TryTake(out _, 30000)) throw new Exception("The stub did not start listening on port 3000");
        }

        public void Dispose()
        {
            // Kill with true ends the whole process tree, since the server never exits on its own.
            server.Kill(true);
            server.Dispose();
        }
    }
}
