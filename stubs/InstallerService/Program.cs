// This is a stand-in for the installer service and its product registry (no real one can be had
// here), for trying and testing the update manager on this machine. It serves IUpdateInstaller and
// IProductRegistry over .NET Remoting (TCP, localhost only): installers are shell scripts run with
// /bin/sh, and the products are those of a products.xml file, which it updates after each install.
// A shell's exit code has 8 bits, so a script's "exit 1602" (cancelled) ends with 66 and its
// "exit 3010" (restart needed) with 194: the service reads 66 and 194 as 1602 and 3010.
//
//     mono InstallerService.exe <products.xml> <port>
//
// It prints "listening on tcp://localhost:PORT/" when ready and runs until it is killed.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Serialization.Formatters;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using Torlalor.UpdateManager.Remoting;
using Torlalor.UpdateManager.UpdateLib.UpdateModel;
using Torlalor.UpdateManager.UpdateModel;

namespace Torlalor.UpdateManager.Stubs.InstallerService
{
    /// <summary>
    /// Starts the service.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Publishes the installer and the product registry on <c>tcp://localhost:args[1]/</c>
        /// under the names of their interfaces, and never returns.
        /// </summary>
        /// <param name="args">The products.xml file and the port.</param>
        /// <returns>2 when the arguments are wrong.</returns>
        public static int Main(string[] args)
        {
            int port;
            if (args.Length != 2 || !File.Exists(args[0]) || !int.TryParse(args[1], out port) || port <= 0 || port > 65535)
            {
                Console.Error.WriteLine("usage: InstallerService.exe <products.xml> <port>");
                return 2;
            }

            IDictionary properties = new Hashtable { { "port", port }, { "bindTo", "127.0.0.1" }, { "name", "InstallerService" } };
            BinaryServerFormatterSinkProvider formatter = new BinaryServerFormatterSinkProvider { TypeFilterLevel = TypeFilterLevel.Full };
            ChannelServices.RegisterChannel(new TcpServerChannel(properties, formatter), false);

            ProductRegistry registry = new ProductRegistry(Path.GetFullPath(args[0]));
            RemotingServices.Marshal(registry, typeof(IProductRegistry).Name);
            RemotingServices.Marshal(new UpdateInstaller(registry), typeof(IUpdateInstaller).Name);

            Console.WriteLine("listening on tcp://localhost:{0}/", port);
            Console.Out.Flush();
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }

    /// <summary>
    /// The installed products, read from products.xml at each call (so a test may edit it) and
    /// written back when an installation changes a version; a product is locked while it is updated.
    /// </summary>
    public class ProductRegistry : MarshalByRefObject, IProductRegistry
    {
        private readonly string _file;
        private readonly object _lock = new object();
        private readonly HashSet<string> _locked = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Creates the registry of the products in <paramref name="file"/>.</summary>
        public ProductRegistry(string file)
        {
            _file = file;
        }

        /// <summary>The product's name; null for an unknown product.</summary>
        public string GetProductName(string productId)
        {
            return Read(productId, "Name");
        }

        /// <summary>Whether a process named like the product's executable (without extension) runs.</summary>
        public bool CheckProductIsRunning(string productId)
        {
            string executable = Read(productId, "ExecutableName");
            if (string.IsNullOrEmpty(executable))
            {
                return false;
            }
            Process[] processes = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(executable));
            Array.ForEach(processes, process => process.Dispose());
            return processes.Length > 0;
        }

        /// <summary>The installed version as a <see cref="Version"/> string; "0.0.0.0" for an unknown product.</summary>
        public string GetInstalledProductVersion(string productId)
        {
            Version version;
            return Version.TryParse(Read(productId, "InstalledVersion"), out version) ? version.ToString() : "0.0.0.0";
        }

        /// <summary>Locks the product; false when it is already locked.</summary>
        public bool LockProduct(string productId)
        {
            lock (_lock)
            {
                return _locked.Add(productId ?? string.Empty);
            }
        }

        /// <summary>Unlocks the product.</summary>
        public void UnlockProduct(string productId)
        {
            lock (_lock)
            {
                _locked.Remove(productId ?? string.Empty);
            }
        }

        /// <summary>Whether the product's installation history is shown.</summary>
        public bool IsShowHistoryEnabled(string productId)
        {
            return string.Equals(Read(productId, "ShowHistory"), "true", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>The executables of all products.</summary>
        public IList<ProductExecutableName> GetProductExecutableNames()
        {
            lock (_lock)
            {
                return Load().Root.Elements("Product")
                    .Select(product => new ProductExecutableName { ProductId = (string)product.Element("ProductId"), ExecutableName = (string)product.Element("ExecutableName") })
                    .ToList();
            }
        }

        /// <summary>Stores the installed version of the product and saves the file; false for an unknown product.</summary>
        internal bool SetInstalledVersion(string productId, string version)
        {
            lock (_lock)
            {
                XDocument document = Load();
                XElement product = Find(document, productId);
                if (product == null)
                {
                    return false;
                }
                product.SetElementValue("InstalledVersion", version);
                using (XmlWriter writer = XmlWriter.Create(_file, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
                {
                    document.Save(writer);
                }
                return true;
            }
        }

        /// <summary>Lives as long as the service: no lease.</summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        private string Read(string productId, string field)
        {
            lock (_lock)
            {
                XElement product = Find(Load(), productId);
                return product == null ? null : (string)product.Element(field);
            }
        }

        private XDocument Load()
        {
            return XDocument.Load(_file, LoadOptions.PreserveWhitespace);
        }

        private static XElement Find(XDocument document, string productId)
        {
            return document.Root.Elements("Product").FirstOrDefault(product => string.Equals(((string)product.Element("ProductId") ?? string.Empty).Trim(), productId, StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>
    /// Runs the installers of updates (shell scripts, with /bin/sh) from the download folder of the
    /// client that created the update.
    /// </summary>
    public class UpdateInstaller : MarshalByRefObject, IUpdateInstaller
    {
        private readonly ProductRegistry _registry;

        /// <summary>Creates the installer that records installed versions in <paramref name="registry"/>.</summary>
        public UpdateInstaller(ProductRegistry registry)
        {
            _registry = registry;
        }

        /// <summary>
        /// Runs the update's primary file and waits for it: exit code 0 or 3010 (restart needed) is
        /// success and stores the update's version as the installed one, 1602 is cancelled, others fail.
        /// </summary>
        public UpdateResult InstallUpdate(Update update, out int returnCode)
        {
            string file = update.LocalDirectory + update.PrimaryFile.FileName;
            Console.WriteLine("installing {0} {1}: {2}", update.Name, update.UpdateVersion, file);
            using (Process process = Start(file, update.LocalDirectory))
            {
                process.WaitForExit();
                returnCode = WindowsCode(process.ExitCode);
            }
            UpdateResult result = returnCode == 0 || returnCode == 3010 ? UpdateResult.Success : returnCode == 1602 ? UpdateResult.Cancelled : UpdateResult.Fail;
            if (result == UpdateResult.Success && !_registry.SetInstalledVersion(update.ProductId, update.UpdateVersion))
            {
                Console.WriteLine("product {0} is not in the registry: its version is not recorded", update.ProductId);
            }
            Console.WriteLine("installed {0} {1}: exit code {2}, {3}", update.Name, update.UpdateVersion, returnCode, result);
            return result;
        }

        /// <summary>
        /// Starts the self update's primary file once the process <paramref name="procId"/> has
        /// ended; true when the file exists and the wait has begun.
        /// </summary>
        public bool StartSelfUpdate(Update update, int procId)
        {
            string file = update.LocalDirectory + update.PrimaryFile.FileName;
            if (!File.Exists(file))
            {
                return false;
            }
            Thread watcher = new Thread(() =>
            {
                while (!HasEnded(procId))
                {
                    Thread.Sleep(500);
                }
                Console.WriteLine("process {0} has ended; starting self update {1}", procId, file);
                using (Process process = Start(file, update.LocalDirectory))
                {
                    process.WaitForExit();
                    Console.WriteLine("self update {0}: exit code {1}", file, WindowsCode(process.ExitCode));
                }
            });
            watcher.IsBackground = true;
            watcher.Start();
            return true;
        }

        /// <summary>Deletes the self update's file (an absolute path); true when it is gone.</summary>
        public bool OnSelfUpdateCompleted(string fileToDelete, int procId)
        {
            if (string.IsNullOrEmpty(fileToDelete) || !Path.IsPathRooted(fileToDelete))
            {
                return false;
            }
            try
            {
                File.Delete(fileToDelete);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                Console.WriteLine("could not delete {0}: {1}", fileToDelete, e.Message);
            }
            return !File.Exists(fileToDelete);
        }

        /// <summary>Nothing: the clients call it through their proxy after each use.</summary>
        public void Dispose()
        {
        }

        /// <summary>Lives as long as the service: no lease.</summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        private static Process Start(string file, string directory)
        {
            ProcessStartInfo start = new ProcessStartInfo("/bin/sh", "\"" + file.Replace("\"", "\\\"") + "\"")
            {
                UseShellExecute = false,
                WorkingDirectory = Directory.Exists(directory) ? directory : Environment.CurrentDirectory
            };
            return Process.Start(start);
        }

        /// <summary>
        /// Gives back the Windows installer codes that a shell's 8-bit exit code cuts short:
        /// <c>exit 1602</c> ends with 66 (1602 &amp; 255) and <c>exit 3010</c> with 194.
        /// </summary>
        private static int WindowsCode(int exitCode)
        {
            return exitCode == (1602 & 255) ? 1602 : exitCode == (3010 & 255) ? 3010 : exitCode;
        }

        /// <summary>Whether the process has ended: gone, or a zombie that no parent has reaped.</summary>
        private static bool HasEnded(int procId)
        {
            try
            {
                Process.GetProcessById(procId).Dispose();
            }
            catch (ArgumentException)
            {
                return true;
            }
            try
            {
                string stat = File.ReadAllText(string.Format(CultureInfo.InvariantCulture, "/proc/{0}/stat", procId));
                return stat.Substring(stat.LastIndexOf(')') + 1).TrimStart().StartsWith("Z", StringComparison.Ordinal);
            }
            catch (IOException)
            {
                return false;
            }
        }
    }
}
