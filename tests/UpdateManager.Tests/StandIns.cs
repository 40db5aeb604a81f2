using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;

namespace UpdateManager.Tests
{
    /// <summary>
    /// Starts the update server and installer service stand-ins on free localhost ports and points
    /// the program's settings at them; stops them when disposed.
    /// </summary>
    internal sealed class StandIns : IDisposable
    {
        private readonly Process _updateServer;
        private readonly Process _installerService;

        /// <param name="bytesPerSecond">When above 0, the update server sends update files at this rate.</param>
        internal StandIns(long bytesPerSecond = 0)
        {
            Www = TestFiles.NewFolder();
            CopyFolder(Path.Combine(RepositoryFolder, "stubs", "UpdateServer", "www"), Www);
            Products = Path.Combine(TestFiles.NewFolder(), "products.xml");
            File.Copy(Path.Combine(RepositoryFolder, "stubs", "InstallerService", "products.xml"), Products);

            int httpPort = FreePort(), tcpPort = FreePort();
            _updateServer = Start("UpdateServer.exe", Www, httpPort, bytesPerSecond);
            _installerService = Start("InstallerService.exe", Products, tcpPort);
            SetSetting("UpdateServerUrl", "http://localhost:" + httpPort + "/");
            SetSetting("InstallerServiceUrl", "tcp://localhost:" + tcpPort + "/");
        }

        /// <summary>The update server's folder, a copy of the example one.</summary>
        internal string Www { get; private set; }

        /// <summary>The installer service's product registry, a copy of the example one.</summary>
        internal string Products { get; private set; }

        internal static string RepositoryFolder
        {
            get
            {
                string folder = AppDomain.CurrentDomain.BaseDirectory;
                while (!Directory.Exists(Path.Combine(folder, "stubs")))
                {
                    folder = Path.GetDirectoryName(folder.TrimEnd(Path.DirectorySeparatorChar));
                }
                return folder;
            }
        }

        /// <summary>
        /// Changes one of the program's settings (present in the test App.config) for this test
        /// run, in the configuration Mono has loaded.
        /// </summary>
        internal static void SetSetting(string key, string value)
        {
            const BindingFlags NonPublic = BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;
            object system = typeof(ConfigurationManager).GetProperty("ConfigurationSystem", NonPublic).GetValue(null, null);
            Configuration configuration = (Configuration)system.GetType().GetProperty("Configuration", NonPublic).GetValue(system, null);
            configuration.AppSettings.Settings[key].Value = value;
        }

        public void Dispose()
        {
            foreach (Process process in new Process[] { _updateServer, _installerService })
            {
                if (!process.HasExited)
                {
                    process.Kill();
                }
                process.WaitForExit();
            }
        }

        private static Process Start(string program, string argument, int port, long bytesPerSecond = 0)
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, program) + "\" \"" + argument + "\" " + port + (bytesPerSecond > 0 ? " " + bytesPerSecond : string.Empty));
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            Process process = Process.Start(info);
            string line = process.StandardOutput.ReadLine();
            if (line == null || !line.StartsWith("listening", StringComparison.Ordinal))
            {
                throw new InvalidOperationException(program + " did not start: " + line);
            }
            return process;
        }

        private static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static void CopyFolder(string source, string target)
        {
            foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                string copy = Path.Combine(target, file.Substring(source.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
        }
    }
}
