/*
 * Runs the console service end to end and checks which shutdown commands it issues in each console
 * mode. Some tests start the real service as a separate process through start.sh and call its
 * shutdown() over net.tcp. Others run the service's classes inside a fresh AppDomain of this test
 * process. Each test gets its own run folder from runFolder, holding a patched settings.xml.
 * Afterwards it reads two files from that folder: stubs-calls.log, the file PLATINUM_STUBS_LOG
 * points at, and the daily XML log. Because the service acts on its own threads, checks poll with
 * waitFor instead of reading once.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using System.Xml;
using global::ConsoleService;
using Xunit;

namespace Tests.ConsoleService
{
    // Service1's own OnStart / OnShutdown, as the service manager calls them.
    public class ServiceUnderTest : Service1
    {
        /// <summary>
        /// Exposes the protected OnStart and OnShutdown so a test can call the service-manager
        /// entry points directly; OnStart gets an empty argument array.
        /// </summary>
        public void Start() { OnStart(new string[0]); }
        public void WindowsShutdown() { OnShutdown(); }
    }

    // Runs the service's classes in an AppDomain of their own: Logs is a singleton that a shutdown stops for good.
    public class DomainRunner : MarshalByRefObject
    {
        /// <summary>
        /// Executes inside the child domain, so the Logs singleton it touches belongs to that
        /// domain; Environment.CurrentDirectory is process-wide, which is why runInDomain restores
        /// it afterwards.
        /// </summary>
        public void Run(string folder, string action)
        {
            Environment.CurrentDirectory = folder;
            // "log" writes one message twice in a row and then an error entry, and stops the log
            // thread before the domain is unloaded; any other action runs the Windows-shutdown
            // path.
            if (action == "log")
            {
                Logs.Instance.addLogEntry("same message", EventTypes.information);
                Logs.Instance.addLogEntry("same message", EventTypes.information);
                Logs.Instance.addLogEntry("other message", EventTypes.error);
                Logs.Instance.stopLogThread();
            }
            else
            {
                new ServiceUnderTest().WindowsShutdown();
            }
        }
    }

    public class ConsoleServiceTests
    {
        static readonly string repo = findRepo();

        /// <summary>
        /// Walks up from the test binary folder until 001_ConsoleService/start.sh exists; if no
        /// ancestor has it, GetDirectoryName eventually returns null and Path.Combine throws.
        /// </summary>
        static string findRepo()
        {
            string d = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(d, "001_ConsoleService", "start.sh"))) d = Path.GetDirectoryName(d);
            return d;
        }

        /// <summary>
        /// Binding port 0 lets the OS pick a free loopback port, which is released at once, so it
        /// is only likely to still be free when the service binds it.
        /// </summary>
        static int freePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        // A run folder made from the shipped settings.xml, as 001_ConsoleService/start.sh makes it.
        static string runFolder(int mode, string localIP, string distantIP, int? port)
        {
            // A GUID folder name keeps runs apart; on Unix "D:" is an ordinary directory name, so
            // settings land in <folder>/D:/Platinum with PlatinumLogs beside them.
            string folder = Path.Combine(Path.GetTempPath(), "cs-" + Guid.NewGuid().ToString("N"));
            string platinum = Path.Combine(folder, "D:", "Platinum");
            Directory.CreateDirectory(Path.Combine(platinum, "PlatinumLogs"));
            XmlDocument settings = new XmlDocument();
            settings.Load(Path.Combine(repo, "001_ConsoleService", "settings.xml"));
            // Only the first element of each tag is rewritten; per the test comments, modes 0, 1
            // and 2 are single, master and slave.
            settings.GetElementsByTagName("multiconsoleMode")[0].InnerText = mode.ToString();
            settings.GetElementsByTagName("LocalBindIP")[0].InnerText = localIP;
            settings.GetElementsByTagName("consoleIP")[0].InnerText = distantIP;
            XmlNode portNode = settings.GetElementsByTagName("ConsoleServicePort")[0];
            // A null port removes the element altogether, so the service falls back to its default
            // port.
            if (port == null) portNode.ParentNode.RemoveChild(portNode);
            else portNode.InnerText = port.ToString();
            settings.Save(Path.Combine(platinum, "settings.xml"));
            return folder;
        }

        /// <summary>
        /// An absent file means no command was recorded, and the empty array then equals an empty
        /// expected array.
        /// </summary>
        static string[] calls(string folder)
        {
            string f = Path.Combine(folder, "stubs-calls.log");
            return File.Exists(f) ? File.ReadAllLines(f) : new string[0];
        }

        static string logText(string folder)
        {
            string dir = Path.Combine(folder, "D:", "Platinum", "PlatinumLogs");
            DateTime now = DateTime.Now;
            // The name uses unpadded local day and month, so the fifth of March gives ..._5_3_
            // followed by the year; a missing file yields "" so Contains stays false while
            // polling.
            string f = Path.Combine(dir, "log_ConsoleService_" + now.Day + "_" + now.Month + "_" + now.Year + ".xml");
            return File.Exists(f) ? File.ReadAllText(f) : "";
        }

        static bool waitFor(Func<bool> condition, int seconds)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (DateTime.Now < end)
            {
                if (condition()) return true;
                Thread.Sleep(200);
            }
            // One last check after the deadline, so a condition that turns true during the final
            // sleep still counts.
            return condition();
        }

        // The README's start command: mono-service in the foreground, the stand-ins recording into the run folder.
        static Process startService(string folder)
        {
            // Runs start.sh through sh with the run folder and --no-daemon, then blocks up to 30
            // seconds for the listening line in the log, failing the test otherwise.
            ProcessStartInfo si = new ProcessStartInfo("sh", "\"" + Path.Combine(repo, "001_ConsoleService", "start.sh") + "\" \"" + folder + "\" --no-daemon");
            si.UseShellExecute = false;
            si.EnvironmentVariables["PLATINUM_STUBS_LOG"] = Path.Combine(folder, "stubs-calls.log");
            Process p = Process.Start(si);
            Assert.True(waitFor(() => logText(folder).Contains("Service host is now listening"), 30), "service did not start");
            return p;
        }

        static void stop(Process p)
        {
            // Errors are ignored because the process may exit between the HasExited check and
            // Kill.
            try { if (!p.HasExited) p.Kill(); } catch (Exception) { }
        }

        static void runInDomain(string folder, string action)
        {
            string old = Environment.GetEnvironmentVariable("PLATINUM_STUBS_LOG");
            string oldPath = Environment.GetEnvironmentVariable("PATH");
            string oldDir = Environment.CurrentDirectory;
            Environment.SetEnvironmentVariable("PLATINUM_STUBS_LOG", Path.Combine(folder, "stubs-calls.log"));
            // The repo's stubs folder is put first on PATH, using the Unix ":" separator; this
            // PATH and the run folder's UPS.bat copy (overwritten if present) are set up for the
            // commands the shutdown path runs.
            Environment.SetEnvironmentVariable("PATH", Path.Combine(repo, "stubs") + ":" + oldPath);
            File.Copy(Path.Combine(repo, "stubs", "UPS.bat"), Path.Combine(folder, "D:", "Platinum", "UPS.bat"), true);
            AppDomain domain = AppDomain.CreateDomain("service-" + action, null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                // DomainRunner derives from MarshalByRefObject, so this returns a proxy and Run
                // executes in the new domain.
                DomainRunner runner = (DomainRunner)domain.CreateInstanceAndUnwrap(typeof(DomainRunner).Assembly.FullName, typeof(DomainRunner).FullName);
                runner.Run(folder, action);
            }
            finally
            {
                // Unloading discards that domain's Logs singleton, which a shutdown has stopped,
                // so the next test starts fresh; the finally block restores the directory and
                // variables even when Run throws.
                AppDomain.Unload(domain);
                Environment.CurrentDirectory = oldDir;
                Environment.SetEnvironmentVariable("PLATINUM_STUBS_LOG", old);
                Environment.SetEnvironmentVariable("PATH", oldPath);
            }
        }

        static void callShutdown(string address)
        {
            // The client channel uses no security and buffered transfer; the factory is closed
            // after the single call.
            NetTcpBinding binding = new NetTcpBinding(SecurityMode.None);
            binding.TransferMode = TransferMode.Buffered;
            ChannelFactory<IConsoleService> factory = new ChannelFactory<IConsoleService>(binding, new EndpointAddress(address));
            factory.CreateChannel().shutdown();
            factory.Close();
        }

        // A remote shutdown(): slave shuts Windows down, master the UPS then Windows, single does neither.
        // The single console's settings have no port: the service listens on the default 8021.
        [Theory]
        [InlineData(2, new[] { "ShutDown /s /t 0" })]
        [InlineData(1, new[] { "UPS.bat ", "ShutDown /s /t 0" })]
        [InlineData(0, new string[0])]
        public void RemoteShutdownActsByConsoleMode(int mode, string[] expected)
        {
            // The single console (mode 0) gets no port element and is reached on 8021; the other
            // modes get a free port.
            int? port = mode == 0 ? (int?)null : freePort();
            string folder = runFolder(mode, "127.0.0.1", "127.0.0.2", port);
            Process service = startService(folder);
            try
            {
                string address = "net.tcp://127.0.0.1:" + (port ?? 8021) + "/ConsoleService/";
                Assert.Contains("Service host is now listening on " + address, logText(folder));
                callShutdown(address);
                Assert.True(waitFor(() => logText(folder).Contains("Distant console shutdown query"), 15));
                // The log line can come before the commands are recorded, so a further second
                // passes before comparing.
                Thread.Sleep(1000);
                // Array equality is ordered: for mode 1 the UPS.bat call must come before
                // ShutDown.
                Assert.Equal(expected, calls(folder));
            }
            finally { stop(service); }
        }

        // Windows shuts down: master and slave call the paired console's shutdown() over net.tcp (here a second
        // service bound to 127.0.0.2); master and single switch the UPS off.
        [Theory]
        [InlineData(1, 2, new[] { "UPS.bat " }, new[] { "ShutDown /s /t 0" })]
        [InlineData(2, 1, new string[0], new[] { "UPS.bat ", "ShutDown /s /t 0" })]
        [InlineData(0, 2, new[] { "UPS.bat " }, new string[0])]
        public void WindowsShutdownReachesPairedConsoleAndUPS(int mode, int distantMode, string[] expectedHere, string[] expectedThere)
        {
            // Both consoles share one port on different loopback addresses. Each console's
            // consoleIP names the other's address, so a call from the local side reaches the
            // distant service.
            int port = freePort();
            string distantFolder = runFolder(distantMode, "127.0.0.2", "127.0.0.1", port);
            Process distant = startService(distantFolder);
            try
            {
                string folder = runFolder(mode, "127.0.0.1", "127.0.0.2", port);
                // Nothing listens for the local console; only its OnShutdown path runs, in
                // process.
                runInDomain(folder, "shutdown");
                Assert.Equal(expectedHere, calls(folder));
                // When the distant side should act, wait until it has recorded that many commands;
                // otherwise a fixed second gives any unexpected call time to show up.
                if (expectedThere.Length > 0)
                    Assert.True(waitFor(() => calls(distantFolder).Length == expectedThere.Length, 15));
                else
                    Thread.Sleep(1000);
                Assert.Equal(expectedThere, calls(distantFolder));
                Assert.Contains("Windows shutdown event received.", logText(folder));
            }
            finally { stop(distant); }
        }

        // The daily XML log: one <message> an entry, a message repeated back to back written once.
        [Fact]
        public void DailyLogWritesEachMessageOnce()
        {
            // No service process starts here; only the Logs class runs, writing into this folder's
            // PlatinumLogs.
            string folder = runFolder(0, "127.0.0.1", "127.0.0.2", 8021);
            runInDomain(folder, "log");
            XmlDocument log = new XmlDocument();
            log.LoadXml(logText(folder));
            // The two back-to-back identical entries must produce a single <event>, leaving
            // exactly two.
            string[] events = log.SelectNodes("/date/message/event").Cast<XmlNode>().Select(n => n.InnerText).ToArray();
            Assert.Equal(new[] { "same message", "other message" }, events);
            // The second event carries the type of EventTypes.error as its "type" attribute.
            Assert.Equal("error", log.SelectNodes("/date/message/event")[1].Attributes["type"].Value);
        }
    }
}
