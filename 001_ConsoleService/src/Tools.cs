/*
 * Shared helpers that read the console mode, peer address, local bind address and port from
 * settings.xml in the install directory. They also run the UPS script, format exception chains for
 * the log and locate the install directory. Each settings getter reloads the file on every call.
 * The mode and address getters log and rethrow on failure, while the port getter falls back to a
 * default.
 */
using System;
using System.Linq;
using System.IO;
using System.Diagnostics;
using System.Xml;

namespace ConsoleService
{
    public class Tools
    {              
        /// <summary>
        /// Multiple console configuration: MulticlientsModes.SingleConsole=0, MulticlientsModes.MasterConsole=1 or MulticlientsModes.SlaveConsole=2
        /// </summary>
        /// reading the local settings.xml file
        public static ushort? getCurrentConsoleMode()
        {
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                // A missing file, missing element or non-numeric text all end in the catch, which
                // logs and rethrows.
                xmlDoc.Load(getCurrentDirectory() + @"\settings.xml");
                return getXMLUShortParameter("multiconsoleMode", xmlDoc);
            }
            catch(Exception e)
            {
                Logs.Instance.addLogEntry("Unable to read local settings file - " + Tools.getEntireExceptionMessage(e), EventTypes.error);
                throw;
            }
        }

        /// <summary>
        /// Console IP adress which you want to be able to remotly shutdown (or to be remotly shutdown)
        /// </summary>
        /// reading the local settings.xml file
        public static String getDistantConsoleIP()
        {
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(getCurrentDirectory() + @"\settings.xml");
                // Returns the text of the first consoleIP element; its absence throws and is
                // logged.
                return getXMLStringParameter("consoleIP", xmlDoc);
            }
            catch (Exception e)
            {
                Logs.Instance.addLogEntry("Unable to read local settings file - " + Tools.getEntireExceptionMessage(e), EventTypes.error);
                throw;
            }
        }

        /// <summary>
        /// Console Local IP adress to bind on and being reachable from distant console
        /// </summary>
        /// reading the local settings.xml file
        public static String getLocalConsoleIP()
        {
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(getCurrentDirectory() + @"\settings.xml");
                // The address the host binds to, taken from the first LocalBindIP element.
                return getXMLStringParameter("LocalBindIP", xmlDoc);
            }
            catch (Exception e)
            {
                Logs.Instance.addLogEntry("Unable to read local settings file - " + Tools.getEntireExceptionMessage(e), EventTypes.error);
                throw;
            }
        }

        /// <summary>
        /// Distant port - call this service from there
        /// </summary>
        /// reading the local settings.xml file
        public static ushort? getDistantConsolePort()
        {
            Nullable<ushort> distantConsolePort = null;
            XmlDocument xmlDoc = new XmlDocument();
            // Loaded outside the try, so a missing or malformed file still throws to the caller;
            // only a missing or invalid port element falls back to 8021.
            xmlDoc.Load(getCurrentDirectory() + @"\settings.xml");
            try
            {
                distantConsolePort = getXMLUShortParameter("ConsoleServicePort", xmlDoc);
            }
            catch (Exception)
            {
                ushort myDefaultConsolePort = 8021;
                Logs.Instance.addLogEntry("Using default distant console port (" + myDefaultConsolePort + ") for the first startup...", EventTypes.error);
                distantConsolePort = myDefaultConsolePort;
            }
            
            return distantConsolePort;
        }

        public static ushort? getXMLUShortParameter(string balise, XmlDocument xmlDoc)
        {
            XmlNodeList distantConsolePortNodeList = xmlDoc.GetElementsByTagName(balise);
            XmlNode distantConsolePortNode = distantConsolePortNodeList[0];
            string distantConsolePortString = distantConsolePortNode.InnerXml;
            // Uses the first element with the tag; with none, the indexer yields null and reading
            // it throws. For example, text 8021 gives 8021, while 70000 overflows and empty text
            // fails to parse, both throwing.
            return Convert.ToUInt16(distantConsolePortString);
        }

        public static String getXMLStringParameter(string balise, XmlDocument xmlDoc)
        {
            XmlNodeList distantConsoleIPList = xmlDoc.GetElementsByTagName(balise);
            // Text of the first matching element; no match throws.
            return distantConsoleIPList[0].InnerText;
        }


        /// <summary>
        /// send UPS command
        /// </summary>
        public static void shutdownUPS()
        {
            try
            {
                // Runs UPS.bat from the install directory and waits up to 5 seconds, only logging
                // a timeout. Any launch error is logged rather than thrown.
                ProcessStartInfo UPSStartInfo = new ProcessStartInfo();
                UPSStartInfo.WorkingDirectory = getCurrentDirectory();
                UPSStartInfo.FileName = "UPS.bat";

                Process UPSProcess = new Process();
                UPSProcess.StartInfo = UPSStartInfo;
                UPSProcess.Start();
                if(!UPSProcess.HasExited)
                {
                    bool finishedProperly = UPSProcess.WaitForExit(5000);
                    if(!finishedProperly)
                        Logs.Instance.addLogEntry("Unable to end the SendUPS process - Timeout exit", EventTypes.error);
                }
            }
            catch (Exception e)
            {
                Logs.Instance.addLogEntry("Could not shutdown UPS - " + getEntireExceptionMessage(e), EventTypes.error);
            }
        }

        /// <summary>
        /// Get catched exception
        /// </summary>
        public static string getEntireExceptionMessage(Exception e)
        {
            String ret = "";
            // Formats the exception and then each inner exception in turn, appending their
            // segments with no separator; a null exception gives an empty string.
            ret = getExceptionOutputFormat(ret, e);
            if (e != null)
            {
                while (e.InnerException != null)
                {
                    e = e.InnerException;
                    ret = getExceptionOutputFormat(ret, e);
                }
            }
            return ret;
        }

        private static string getExceptionOutputFormat(string ret, Exception e)
        {
            // Exceptions that were never thrown have no stack trace and add nothing.
            if (
                e != null && e.Message != null &&
                e.StackTrace != null
                )
            {
                StackTrace st = new StackTrace(e, true);
                
                // Each segment is the message, then --- and the stack trace, then --- Lines : and
                // each frame's line number followed by a comma; frames without debug line
                // information report 0.
                ret += e.Message;
                ret = ret + " --- " + e.StackTrace;
                ret += " --- Lines : ";
               
                StackFrame[] stackFrames = st.GetFrames();
                if (stackFrames != null)
                    foreach (StackFrame sf in stackFrames)
                        ret = ret + Convert.ToString(sf.GetFileLineNumber()) + ", ";
            }
            return ret;
        }

        /// <summary>
        /// Return the installation directory: on C: only if the viewer is missing on D: and present on C:, else on D:
        /// </summary>
        public static string getCurrentDirectory()
        {
            // Examples: if D has PlatinumView.exe, the result is D:\Platinum; if only C has it,
            // C:\Platinum; if neither has it, still D:\Platinum.
            string myDirectory = @"D:\Platinum";
            string myCDirectory = myDirectory;

            if (!File.Exists(myDirectory + @"\PlatinumView.exe"))
            {
                myDirectory = @"C:\Platinum";
                if (File.Exists(myDirectory + @"\PlatinumView.exe"))
                    myCDirectory = myDirectory;
            }
            
            return myCDirectory;
        }

        public static void createDirectory(string path)
        {
            try
            {
                // Any failure is ignored; callers learn of it only when they next use the
                // directory.
                Directory.CreateDirectory(path);
            }
            catch (Exception) { }
        }
    }
}
