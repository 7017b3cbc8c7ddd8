/*
 * Provides the shared test helpers: FTP server processes, temp folders, free ports, random data,
 * polling waits, starting and killing the service, reading its logs, and running SQL against the
 * configured database.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using System.Threading;
using MySql.Data.MySqlClient;
using Xunit;

// The service tests start child processes and share the one database.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RalleLor.Profiler.FTPOS.Tests
{
    /// <summary>A pyftpdlib server on a free loopback port, serving a temp folder.</summary>
    public sealed class FtpStandIn : IDisposable
    {
        /// <summary>
        /// Property initializers run before the constructor body, so Root and Port are ready for
        /// the command line.
        /// </summary>
        public string Root { get; } = TestSupport.NewTempFolder();
        public int Port { get; } = TestSupport.FreePort();
        public string Address => $"127.0.0.1:{Port}";
        private readonly Process _process;

        public FtpStandIn(string user, string password)
        {
            // pyftpdlib serves Root with write access for the one given user. Output is redirected
            // and drained asynchronously so full pipes cannot stall the server.
            _process = Process.Start(new ProcessStartInfo("/usr/bin/python3",
                $"-m pyftpdlib -i 127.0.0.1 -p {Port} -w -u {user} -P {password} -d {Root}")
            { RedirectStandardError = true, RedirectStandardOutput = true });
            _process.BeginErrorReadLine();
            _process.BeginOutputReadLine();
            // The server is ready once a TCP connection succeeds; a SocketException means it is
            // not listening yet.
            TestSupport.WaitUntil(() =>
            {
                try { using (new TcpClient("127.0.0.1", Port)) return true; }
                catch (SocketException) { return false; }
            }, "pyftpdlib listening");
        }

        /// <summary>
        /// Creates any missing parent folders and returns the full local path, so tests can watch
        /// or compare the file later.
        /// </summary>
        public string Put(string relativePath, byte[] bytes)
        {
            string path = Path.Combine(Root, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, bytes);
            return path;
        }

        /// <summary>
        /// Kill ends the server process; its Root folder stays on disk.
        /// </summary>
        public void Dispose() => _process.Kill();
    }

    public static class TestSupport
    {
        public static string ProgramFolder => Path.GetDirectoryName(typeof(Worker).Assembly.Location);

        /// <summary>
        /// Read again on every access from the appsettings.json next to the built program, under
        /// the "dbConnection" key.
        /// </summary>
        public static string ShippedDbConnection =>
            JsonDocument.Parse(File.ReadAllText(Path.Combine(ProgramFolder, "appsettings.json")))
                .RootElement.GetProperty("dbConnection").GetString();

        public static string NewTempFolder()
        {
            string path = Path.Combine(Path.GetTempPath(), "ftpos-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// Port 0 lets the system pick a free port. The listener is stopped so the caller can bind
        /// it, and the port is only known to be free at that moment.
        /// </summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static byte[] RandomBytes(int length)
        {
            var bytes = new byte[length];
            Random.Shared.NextBytes(bytes);
            return bytes;
        }

        /// <summary>
        /// Checks the condition first, then polls every 200 ms, throwing TimeoutException once the
        /// limit (60 seconds by default) has passed.
        /// </summary>
        public static void WaitUntil(Func<bool> condition, string what, int seconds = 60)
        {
            var clock = Stopwatch.StartNew();
            while (!condition())
            {
                if (clock.Elapsed.TotalSeconds > seconds) throw new TimeoutException("Timed out waiting for " + what);
                Thread.Sleep(200);
            }
        }

        /// <summary>Runs the built service with its settings on the command line; returns its process id.</summary>
        public static int StartService(params string[] settings)
        {
            // Runs the program's assembly through dotnet from its own folder. ArgumentList passes
            // each setting as its own argument without manual quoting, and output is drained so
            // the child never blocks on a full pipe.
            var info = new ProcessStartInfo("dotnet")
            { WorkingDirectory = ProgramFolder, RedirectStandardOutput = true, RedirectStandardError = true };
            info.ArgumentList.Add(typeof(Worker).Assembly.Location);
            foreach (string setting in settings) info.ArgumentList.Add(setting);
            var process = Process.Start(info);
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            return process.Id;
        }

        /// <summary>
        /// Looks the process up again by id; GetProcessById throws if it has already exited.
        /// </summary>
        public static void StopService(int processId) => Process.GetProcessById(processId).Kill();

        /// <summary>
        /// Joins every .txt file under Drive/TollXpert/Log, recursively. Before the first log is
        /// written it returns "", so polling can start early.
        /// </summary>
        public static string ReadLogs(string drive)
        {
            string folder = Path.Combine(drive, "TollXpert", "Log");
            if (!Directory.Exists(folder)) return "";
            string text = "";
            foreach (string file in Directory.GetFiles(folder, "*.txt", SearchOption.AllDirectories))
                text += File.ReadAllText(file);
            return text;
        }

        /// <summary>
        /// Opens a new connection for every call, binds each named parameter, and returns the
        /// number of rows affected.
        /// </summary>
        public static int Execute(string sql, params (string Name, object Value)[] values)
        {
            using (var connection = new MySqlConnection(ShippedDbConnection))
            using (var command = new MySqlCommand(sql, connection))
            {
                foreach (var value in values) command.Parameters.AddWithValue(value.Name, value.Value);
                connection.Open();
                return command.ExecuteNonQuery();
            }
        }
    }
}
