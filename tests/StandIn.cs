using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace tests
{
    /// <summary>Runs one of the Python stand-ins in stubs/ on a loopback port with a data file of the test's.</summary>
    sealed class StandIn : IDisposable
    {
        /// <summary>
        /// Four levels up from the test binaries is the folder holding stubs.
        /// </summary>
        public static readonly string Stubs = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "stubs"));

        readonly Process process;
        /// <summary>
        /// The data file belongs to this instance and is deleted in Dispose.
        /// </summary>
        readonly string data = Path.GetTempFileName();

        public StandIn(string script, int port, string json)
        {
            File.WriteAllText(data, json);
            process = Process.Start(new ProcessStartInfo("python3", $"\"{Path.Combine(Stubs, script)}\" {port} \"{data}\"") { UseShellExecute = false });
            // Polls for up to about 10 seconds at 100 ms per try. After 100 failed tries the
            // SocketException passes the filter and the constructor throws.
            for (int tries = 0; ; tries++)
            {
                try { using (new TcpClient("127.0.0.1", port)) return; }
                catch (SocketException) when (tries < 100) { Thread.Sleep(100); }
            }
        }

        public void Dispose()
        {
            process.Kill();
            // Waits for the process to end before its data file is deleted.
            process.WaitForExit();
            File.Delete(data);
        }
    }
}
