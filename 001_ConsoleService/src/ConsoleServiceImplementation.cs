/*
 * Receives the peer console's remote shutdown request and powers this machine off according to the
 * local multi-console mode. It first marks the shutdown as remote, so that Service1's own Windows
 * shutdown handler will not call the peer back.
 */
using System;
using System.Linq;
using System.ServiceModel;
using System.Diagnostics;


namespace ConsoleService
{
    /// <summary>
    /// One shared instance serves every call, one call at a time.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single,
            ConcurrencyMode = ConcurrencyMode.Single)]
    public class ConsoleServiceImplementation : IConsoleService
    {
        public void shutdown()
        {
            try
            {
                Logs.Instance.addLogEntry("Distant console shutdown query", EventTypes.information);
                Logs.ignoreShutdown = true;
               
                ushort? multiConsoleMode = Tools.getCurrentConsoleMode();
                // A slave powers off at once. A master runs the UPS script first and then powers
                // off. A single console only stops logging here.
                if (multiConsoleMode == MulticlientsModes.SlaveConsole && multiConsoleMode != null)
                {
                    Process.Start("ShutDown", "/s /t 0");
                }
                else if (multiConsoleMode == MulticlientsModes.MasterConsole && multiConsoleMode != null)
                {
                    Tools.shutdownUPS();
                    Process.Start("ShutDown", "/s /t 0");
                }
                Logs.Instance.stopLogThread();
            }
            catch(Exception e)
            {
                Logs.Instance.addLogEntry("Unable to handle distant console shutdown query : " + Tools.getEntireExceptionMessage(e), EventTypes.error);
                Logs.Instance.stopLogThread();
            }
        }

        
    }
}
