/*
 * Acts as a service installer when started interactively and as the Windows service host
 * otherwise. With --install it installs ConsoleService through the framework installer, which
 * picks up ProjectInstaller, and then starts it. With --uninstall it removes the service. Each
 * path logs its result and waits for the log worker to flush before exiting.
 */
using System.ServiceProcess;
using System;
using System.Configuration.Install;
using System.Reflection;
using System.Threading;

namespace ConsoleService
{
    static class Program
    {
        static void Main(string[] args)
        {
            if (Environment.UserInteractive)
            {
                String myServiceName = "ConsoleService";

                bool serviceIsRunning = false;
                // GetServices lists installed services whatever their status, so the flag means a
                // service with this name exists, not that it is running.
                foreach (ServiceController sc in ServiceController.GetServices())
                {
                    if (sc.ServiceName.Equals(myServiceName))
                    {
                        serviceIsRunning = true;
                    }
                }
               
                // Arguments are joined with no separator, so the text must equal --install or
                // --uninstall exactly once joined; anything else does nothing.
                switch (string.Concat(args))
                {
                    case "--install":
                        // Already installed: nothing to do.
                        if (serviceIsRunning)
                            return;

                        try
                        {
                            ManagedInstallerClass.InstallHelper(new string[] { Assembly.GetExecutingAssembly().Location });
                            Logs.Instance.addLogEntry("ConsoleService was succesfully installed!", EventTypes.error);
                            waitForLogsAreWritten();

                            using (ServiceController sc = new ServiceController(myServiceName))
                            {
                                sc.Refresh();
                                if (sc.Status != ServiceControllerStatus.Running)
                                {
                                    sc.Start();
                                    // Waits up to 10 seconds; a timeout throws and is logged by
                                    // the catch below.
                                    sc.WaitForStatus(ServiceControllerStatus.Running, new TimeSpan(0, 0, 10));
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            Logs.Instance.addLogEntry("Unable to install or start ConsoleService - " + Tools.getEntireExceptionMessage(e), EventTypes.error);
                            waitForLogsAreWritten();
                        }

                        break;

                    case "--uninstall":

                        if (serviceIsRunning)
                        {
                            try
                            {
                                ManagedInstallerClass.InstallHelper(new string[] { "/u", Assembly.GetExecutingAssembly().Location });
                                Logs.Instance.addLogEntry("ConsoleService was succesfully uninstalled", EventTypes.error);
                            }
                            catch (Exception e)
                            {
                                Logs.Instance.addLogEntry("Unable to uninstall ConsoleService - " + Tools.getEntireExceptionMessage(e), EventTypes.error);
                            }
                            // Logging is asynchronous, so the process must stay alive long enough
                            // for the worker to write the entry.
                            waitForLogsAreWritten();
                            return;
                        }
                        break;
                }
            }
            else
            {
                // A non-interactive start means the service control manager launched the process.
                ServiceBase[] ServicesToRun;
                ServicesToRun = new ServiceBase[] 
			    { 
				    new Service1() 
			    };
                ServiceBase.Run(ServicesToRun);
            }
        }

        /// <summary>
        /// Sleeps two log cycles (2000 ms) so queued entries reach the file before the process
        /// exits.
        /// </summary>
        static void waitForLogsAreWritten()
        {
            Thread.Sleep(Convert.ToInt32(Logs.cycleLength) * 2);
        }
    }
}
