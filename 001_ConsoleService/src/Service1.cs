/*
 * Windows service that hosts the remote shutdown endpoint and, when Windows shuts down, passes the
 * shutdown on to the peer console and the UPS. OnStart opens a net.tcp host for
 * ConsoleServiceImplementation on the local bind address. OnShutdown runs windowsCloses, which
 * uses the console mode from settings.xml to decide whether to call the peer's shutdown and run
 * the UPS script, then stops logging. The ignoreShutdown flag, set by
 * ConsoleServiceImplementation, keeps a console shut down by its peer from calling that peer back.
 */
using System;
using System.ServiceProcess;
using System.ServiceModel;
using System.Threading;

namespace ConsoleService
{
    public partial class Service1 : ServiceBase
    {
        private Logs myLogs = Logs.Instance;
        ConsoleServiceImplementation myService;
        ServiceHost myServiceHost;
        /// <summary>
        /// Client proxy to the peer's endpoint, created lazily on the first outgoing shutdown.
        /// </summary>
        IConsoleService myDistantService;
        /// <summary>
        /// Guards the channel recreation block in shutdownDistantConsole.
        /// </summary>
        bool openingService = false;
        ChannelFactory<IConsoleService> pipeFactory;

        public Service1()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Used by both the host and the client so the two consoles agree: no transport security,
        /// 6-second open, close and receive timeouts, and a 3-second send timeout.
        /// </summary>
        static NetTcpBinding getServiceBinding()
        {
            NetTcpBinding binding = new NetTcpBinding();
            binding.CloseTimeout = new TimeSpan(0, 0, 6);
            binding.OpenTimeout = new TimeSpan(0, 0, 6);
            binding.SendTimeout = new TimeSpan(0, 0, 3);
            binding.ReceiveTimeout = new TimeSpan(0, 0, 6);
            binding.TransferMode = TransferMode.Buffered;

            NetTcpSecurity security = new NetTcpSecurity();
            security.Mode = SecurityMode.None;
            binding.Security = security;

            return binding;
        }

        protected override void OnStart(string[] args)
        {
            startHostingService(0);
        }

        /// <summary>
        /// Tries to open the host and retries after 10 seconds on failure. Attempts run with counts
        /// 0 to 5, so there are at most six, and OnStart can block for about a minute before giving
        /// up.
        /// </summary>
        private void startHostingService(int nbRetries)
        {
            try
            {
                if (nbRetries < 6)
                {
                    // The host port comes from the same setting used to reach the peer, so both
                    // consoles listen on the same port (8021 when the setting is missing).
                    String address = "net.tcp://" + Tools.getLocalConsoleIP() + ":" + Tools.getDistantConsolePort() + "/ConsoleService/";
                                      
                    myService = new ConsoleServiceImplementation();
                    // Hosting an existing instance relies on the single-instance behaviour
                    // declared on ConsoleServiceImplementation.
                    myServiceHost = new ServiceHost(myService);
                    myServiceHost.AddServiceEndpoint(typeof(IConsoleService), getServiceBinding(), address);
                    myServiceHost.Open();

                    myLogs.addLogEntry("Service host is now listening on " + address, EventTypes.information);
                }
            }
            catch(Exception e)
            {
                myLogs.addLogEntry("Unable to start service host, retrying... - " + Tools.getEntireExceptionMessage(e), EventTypes.error);
                Thread.Sleep(10000);
                nbRetries++;
                startHostingService(nbRetries);
            }
        }

        protected override void OnShutdown()
        {
            try
            {
                myLogs.addLogEntry("Windows shutdown event received.", EventTypes.information);
                windowsCloses();
            }
            catch (Exception e)
            {
                myLogs.addLogEntry("Unable to handle shutdown : " + Tools.getEntireExceptionMessage(e), EventTypes.error);
                Logs.Instance.stopLogThread();
            }
        }
               
        private void windowsCloses()
        {
            // Skipped when the peer already requested this shutdown, so the two consoles do not
            // call each other in a loop.
            if (!Logs.ignoreShutdown)
            {
                // Mode 1 (master) calls the slave and runs the UPS script. Mode 2 (slave) calls
                // the master, which handles the UPS. Mode 0 only runs the UPS script, and other
                // values just stop logging. A failed peer call throws, so the UPS step is skipped.
                ushort? multiConsoleMode = Tools.getCurrentConsoleMode();
                if (multiConsoleMode == MulticlientsModes.MasterConsole &&
                    multiConsoleMode != null)
                {
                    //Master

                    //Shutdown Slave
                    shutdownDistantConsole();

                    //Shutdown UPS
                    Tools.shutdownUPS();
                }
                else if (multiConsoleMode == MulticlientsModes.SlaveConsole &&
                    multiConsoleMode != null)
                {
                    //Slave

                    //Shutdown Master
                    shutdownDistantConsole();

                    //Shutdown UPS
                    //Done by the Master
                }
                else if (multiConsoleMode == MulticlientsModes.SingleConsole &&
                    multiConsoleMode != null)
                {
                    //Shutdown Slave
                    //Nothing to do

                    //Shutdown UPS
                    Tools.shutdownUPS();
                    //Because SingleConsole == no shutdown() called... so need to shutdownUPS here
                }

                myLogs.addLogEntry("Stoping the logs - shutting down...", EventTypes.information);
                Logs.Instance.stopLogThread();
            }
        }

        /// <summary>
        /// Creates the channel factory and proxy once, and recreates the proxy when the factory's
        /// state is anything but Opened. It then sends the one-way shutdown; on failure it logs,
        /// stops logging and rethrows to the caller.
        /// </summary>
        private void shutdownDistantConsole()
        {
            try
            {
                if (myDistantService == null)
                {
                    EndpointAddress endPoint = new EndpointAddress("net.tcp://" + Tools.getDistantConsoleIP() + ":" + Tools.getDistantConsolePort() + "/ConsoleService/");
                    pipeFactory = new ChannelFactory<IConsoleService>(getServiceBinding(), endPoint);
                    myDistantService = pipeFactory.CreateChannel();
                }
                
                if (pipeFactory.State != CommunicationState.Opened && !openingService)
                {
                    openingService = true;
                    myDistantService = pipeFactory.CreateChannel();
                    openingService = false;
                }
                
                myDistantService.shutdown();
            }
            catch (Exception e)
            {
                myLogs.addLogEntry("Unable to reach distant console : " + Tools.getEntireExceptionMessage(e), EventTypes.error);
                myLogs.stopLogThread();
                throw;
            }
        }

        /// <summary>
        /// Closes the host and client factory before disposing components; failures are logged, and
        /// base disposal runs either way.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    if (myServiceHost != null)
                    {
                        myServiceHost.Close();
                    }
                    if (pipeFactory != null)
                    {
                        pipeFactory.Close();
                    }
                    if (components != null)
                    {
                        components.Dispose();
                    }
                }
            }
            catch(Exception e)
            {
                Logs.Instance.addLogEntry("Unable to dispose (Service1) - " + Tools.getEntireExceptionMessage(e), EventTypes.error);
            }
            base.Dispose(disposing);
        }

    }
}
