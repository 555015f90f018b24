/*
 * Static helpers shared across the console application. They cover unit conversion and calibration
 * clamping, scan angle and time lists, FTP listing, upload, download and delete, file and
 * directory wrappers, XML and emergency-file parsing, and the tomosynthesis metadata-to-XML
 * conversion. Many helpers read the running App, its settings and the TableService, Units and Logs
 * singletons, so the WPF application must already exist. Every FTP helper builds its request
 * through getFTP, and getDirectoryTree feeds both findFileName and the existence check in
 * deleteFTPFile. The file wrappers report a failure through the App and then rethrow the original
 * exception.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;
using System.Xml;
using System.Threading;
using System.Net.Mail;
using System.Windows.Threading;
using MathNet.Numerics.LinearAlgebra.Double;
using System.Reflection;
using System.IO;
using System.Text.RegularExpressions;
using System.Globalization;
using System.ServiceProcess;
using System.Net;
using System.Linq;
using System.Management;
using PlatinumView;
using System.Diagnostics;
using System.Windows.Media;
using System.Windows.Media.TextFormatting;

namespace PlatinumView
{
    /// <summary>
    /// Various tools for Platinumview
    /// </summary>
    public partial class PlatinumTools
    {
        /// <summary>
        /// Axis identifiers used by the table hardware
        /// </summary>
        private enum TableAxis : ushort
        {
            /// <summary>
            /// These values are the axis ids that getPositionHashset places into AxisPositions. The
            /// numbering skips several ids, so each member must keep its explicit value rather than
            /// rely on its position.
            /// </summary>
            panelHF = 0,
            panelIO = 1,
            lifter = 2,
            tilting = 3,
            column = 4,
            tube = 5,
            focal = 6,
            transCol = 9,
            longCol = 10,
            sid = 13,
            directMode = 16
        }

        /// <summary>
        /// When setting some values to the hardware (such as limits axis values), if the given value
        /// is out of the calibration range, the calibration value will be used instead
        /// </summary>
        /// <param name="axis"></param>
        /// <param name="axisMinCalibration"></param>
        /// <param name="axisMaxCalibration"></param>
        /// <returns></returns>
        public static UnitValue getCalibrationCompatibleValue(UnitValue axis, UnitValue axisMinCalibration, UnitValue axisMaxCalibration)
        {
            // Both sides are divided by their own unit's multiply factor, so values stored in
            // different units compare on one scale. Example: an axis of 500 with factor 1 against
            // a maximum of 4000 with factor 10 compares 500 with 400, so the maximum calibration
            // object itself is returned, still in its own unit. A value equal to a bound is
            // returned unchanged.
            if ((axis.axisPosition / axis.unit.myMultiplyFactor) > (axisMaxCalibration.axisPosition / axisMaxCalibration.unit.myMultiplyFactor))
            {
                return axisMaxCalibration;
            }

            if ((axis.axisPosition / axis.unit.myMultiplyFactor) < (axisMinCalibration.axisPosition / axisMinCalibration.unit.myMultiplyFactor))
            {
                return axisMinCalibration;
            }

            return axis;
        }

        public static void processResourcesScreenshot()
        {
            // Builds one multi-line text from Windows performance counters for the current
            // process, whose counter instance is named after the executable without its extension,
            // and writes it as a single log entry at level 6.
            string ret = "Processing resources screenshot : " + Environment.NewLine;
            try
            {
                string processName = Path.GetFileNameWithoutExtension(Process.GetCurrentProcess().MainModule.FileName);
                using (PerformanceCounter pf = (new PerformanceCounter("Process", "Handle Count", processName, true)))
                {
                    ret += "PV Handles = " +  Convert.ToInt32(pf.NextValue()) + Environment.NewLine;
                }
                using (PerformanceCounter pf = new PerformanceCounter("Process", "Thread Count", processName, true))
                {
                    int workerThreads = 0;
                    int portThreads = 0;
                    // The thread-pool figures are the maximum worker and completion-port thread
                    // counts allowed by the pool, not the threads in use, and sit beside the
                    // process thread count for context.
                    ThreadPool.GetMaxThreads(out workerThreads, out portThreads);
                    ret += "PV Threads = " + Convert.ToInt32(pf.NextValue()) + " [Maximum worker threads = " + workerThreads + " ; Maximum completion port threads = " + portThreads + "]" + Environment.NewLine;
                }
                using (PerformanceCounter pf = (new PerformanceCounter("Process", "Working Set", processName, true)))
                {
                    int processedMemory = Convert.ToInt32(pf.NextValue());
                    // The working set arrives in bytes and is shown in megabytes: 268435456 / 1024
                    // / 1024 = 256, rounded to a whole number.
                    ret += "PV memory working set = " + Math.Round(((double)processedMemory/1024d/1024d),0) + "Mb" + Environment.NewLine;
                }
                using (PerformanceCounter pf = (new PerformanceCounter("Processor", "% Processor Time", "_Total", true)))
                {
                    using (PerformanceCounter pf2 = (new PerformanceCounter("Process", "% Processor Time", processName, true)))
                    {
                        ret += "CPU = " + Convert.ToInt32(pf2.NextValue()) + "% (Total = " + Convert.ToInt32(pf.NextValue()) + ")" + Environment.NewLine;    
                    }
                }
                // Drive counters are read only when the drive root exists, so a machine without a
                // D: drive simply has no line for it.
                if (System.IO.Directory.Exists("C:\\"))
                {
                    using (PerformanceCounter pf = (new PerformanceCounter("LogicalDisk", "% Free Space", "C:", true)))
                    {
                        ret += "Free space in C: = " + Convert.ToInt32(pf.NextValue()) + "%" + Environment.NewLine;
                    }
                }
                if (System.IO.Directory.Exists("D:\\"))
                {
                    using (PerformanceCounter pf = (new PerformanceCounter("LogicalDisk", "% Free Space", "D:", true)))
                    {
                        ret += "Free space in D: = " + Convert.ToInt32(pf.NextValue()) + "%" + Environment.NewLine;
                    }
                }
                

                Logs.Instance.addLogEntry(ret, 6);
            }
            catch (Exception e)
            {
                // Text gathered before the failure is kept and logged together with the full
                // exception chain, so readings taken before a counter failed still reach the log.
                ret += "Unable to get other resources screenshot - " + PlatinumTools.getEntireExceptionMessage(e);
                Logs.Instance.addLogEntry(ret, 6);
            }
        }

        /// <summary>
        /// Selects the item in the ComboBox that is linked to a toSelect object. Since some
        /// ComboBox items will use a class, we have to search an element that references toSelect 
        /// (it coud be a different instance of the same type).
        /// </summary>
        public static void comboBoxSelection<T>(ComboBox combo, T toSelect)
        {
            // Every item must be a PlatinumComboBoxItem<T>; any other item type makes the foreach
            // cast throw InvalidCastException. The loop does not stop at the first match, so with
            // duplicates the last matching item ends up selected. A null AttachedObject throws on
            // Equals, and when nothing matches the current selection is left as it was.
            foreach (PlatinumComboBoxItem<T> other in combo.Items)
            {
                T temp = other.AttachedObject;
                if (temp.Equals(toSelect))
                {
                    combo.SelectedItem = other;
                }
            }
        }

        /// <summary>
        /// Returns the start type of a given service. If the service is not found, null is returned
        /// </summary>
        public static ushort? getServiceStartType(string serviceName)
        {
            ushort? ret = null;
            // Reads the service's key under the local machine services tree. A missing key yields
            // null, and an existing key without a Start value gives 0, because Convert.ToUInt16
            // turns null into 0. Windows stores 2 in this value for automatic start.
            Microsoft.Win32.RegistryKey registryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Services\\" + serviceName, false);
            if (registryKey != null)
            {
                ret = Convert.ToUInt16(registryKey.GetValue("Start"));
            }
            return ret;
        }

        /// <summary>
        /// Synchronizes time between the Duet and the console
        /// </summary>
        /// <param name="duetIP"></param>
        private static void timeSync(string duetIP)
        {
            // Only letters, digits, dots, colons and hyphens are accepted, which covers IPv4, IPv6
            // and host names and keeps any other character off the batch command line. A null or
            // empty address skips the check, and the batch then runs with no argument.
            if (!String.IsNullOrEmpty(duetIP) && !Regex.IsMatch(duetIP, "^[A-Za-z0-9.:\\-]+$"))
            {
                Logs.Instance.addLogEntry("Unable to synchronize time with the Duet - invalid address", 1);
                return;
            }
            ProcessStartInfo proc = new ProcessStartInfo();
            proc.WorkingDirectory = getCurrentDirectory();
            proc.FileName = "duetTimeSync.bat";
            proc.Arguments = duetIP;
            Process process = new Process();
            process.StartInfo = proc;
            process.Start();
            // Waits at most 20 seconds. On timeout the batch is left running and only an error is
            // logged, so the caller is never blocked longer than that.
            if (!process.HasExited)
            {
                bool exited = process.WaitForExit(20000);
                if (!exited)
                {
                    Logs.Instance.addLogEntry("Unable to end the duet time sync process - Timeout exit", 1);
                }
            }
        }

        /// <summary>
        /// Verifies if a W32Time service is running and if the start type allows it to be running.
        /// A non-synchronized time between the Duet and the console will trigger error messages when trying to communicate
        /// with the Duet.
        /// </summary>
        public static void duetTimeSynchronisation(bool force, string duetIP)
        {
            try
            {
                // A forced call synchronizes at once and skips the Windows time service check.
                if (force)
                {
                    timeSync(duetIP);
                    return;
                }

                string serviceName = "W32Time";
                // Test synchronisation every time PlatinumView starts (since the device is always on
                // the computer clock can change between two startups)
                using (ServiceController w32Time = new ServiceController(serviceName))
                {
                    w32Time.Refresh();
                    // Without forcing, time is pushed only when W32Time is stopped and its start
                    // type is either not automatic (2) or cannot be read. A service in any other
                    // state, or one set to start automatically, is left to keep the clock. Any
                    // failure, such as the service not being installed, is logged at level 1 and
                    // not rethrown.
                    if (w32Time.Status == ServiceControllerStatus.Stopped)
                    {
                        ushort? startType = getServiceStartType(serviceName);
                        // Time synchronization service is stopped, service start type is not auto
                        if (startType == null || startType != 2)
                        {
                            timeSync(duetIP);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logs.Instance.addLogEntry("Could not synchronize time between the Duet and the console - " + getEntireExceptionMessage(e), 1);
            }
        }

        /// <summary>
        /// The classical Zip library doesn't allow to create archives with an encrypted name so a 7-zip console application is used instead
        /// </summary>
        /// <param name="destinationFilePath"></param>
        /// <param name="sourceDirectory"></param>
        public static void zipFiles(string destinationFilePath, string sourceDirectory)
        {
            ProcessStartInfo proc = new ProcessStartInfo();
            proc.WorkingDirectory = getCurrentDirectory();
            proc.FileName = "7za.exe";
            // The arguments are a (add), -tzip (zip format), the destination, the source directory
            // with \* to take its contents, and -mx1 for the fastest compression level. Double
            // quotes are stripped from both paths so they cannot end the quoting early, and null
            // paths become empty. Example: out.zip and logs give a -tzip "out.zip" "logs\*" -mx1.
            // WaitForExit has no timeout, so the call blocks until 7za ends.
            proc.Arguments = "a -tzip \"" + (destinationFilePath ?? "").Replace("\"", "") + "\" \"" + (sourceDirectory ?? "").Replace("\"", "") + "\\*\"" + " -mx1";
            Process process = new Process();
            process.StartInfo = proc;
            process.Start();
            process.WaitForExit();
        }

        /// <summary>
        /// Replaces the complicated toString() methods for C# sets
        /// </summary>
        public static string toString<T>(HashSet<HashSet<T>> set)
        {
            string ret = "{ ";
            foreach (HashSet<T> other in set)
            {
                // Each inner set is rendered by the single-set overload and followed by " ; ".
                // Example: {{1,2},{3}} prints as "{ { 1 ; 2 ;  }  ; { 3 ;  }  ;  } ", with sets in
                // their enumeration order.
                ret += toString<T>(other) + " ; ";
            }
            ret += " } ";

            return ret;
        }

        public static string toString<T>(HashSet<T> set)
        {
            string ret = "{ ";
            foreach (T other in set)
            {
                // Elements go through string concatenation, so each uses its own ToString and a
                // null element adds nothing. {1,2} gives "{ 1 ; 2 ;  } " and an empty set gives "{
                // } ".
                ret += other + " ; ";
            }
            ret += " } ";

            return ret;
        }

        /// <summary>
        /// Merges sets of sets of integers, removing duplicates
        /// </summary>
        public static HashSet<int> Melt(HashSet<HashSet<int>> set)
        {
            HashSet<int> hsInteger = new HashSet<int>();
            foreach (HashSet<int> hs in set)
            {
                foreach (int hsi in hs)
                {
                    // Duplicates across inner sets collapse because the result is a set:
                    // {{1,2},{2,3}} melts to {1,2,3}. An empty outer set gives an empty result.
                    hsInteger.Add(hsi);
                }
            }
            return hsInteger;
        }

        /// <summary>
        /// For backup purpose, the xml script will be saved on a source file before being saved in its destination
        /// </summary>
        public static void saveXML(XmlDocument doc, string path)
        {
            string backupPath = getCurrentDirectory() + "\\filesBackup";
            if (!Directory.Exists(backupPath))
            {
                createDirectory(backupPath);
            }
            string fileName = System.IO.Path.GetFileName(path);
            string previousVersion = backupPath + "\\" + fileName;
            // The backup copy is written first, under filesBackup in the application directory
            // with the same file name, so it exists even if saving to the real path then fails.
            // Files with the same name from different folders share one backup slot, and the
            // latest save replaces the earlier one.
            doc.Save(previousVersion);
            doc.Save(path);
        }

        /// <summary>
        /// Synchronous UI Execution returning the result of the executed function
        /// </summary>
        /// <param name="dlg">Graphical function to execute</param>
        /// <param name="exceptionMessage">Message of the exception raised when the function returns nothing</param>
        public static T SynchronousUIThreadExecution<T>(Delegate dlg, string exceptionMessage)
        {
            if (System.Windows.Application.Current != null)
            {
                // Dispatcher.Invoke blocks until the delegate has run on the UI thread and hands
                // back its return value. A null result, including from a delegate that returns
                // void, throws an Exception with the given message.
                object result = System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, dlg);
                if (result != null)
                {
                    // The cast throws InvalidCastException when the delegate returns a type other
                    // than T.
                    return (T)result;
                }
                throw new Exception(exceptionMessage);
            }
            // With no Application, as during shutdown, nothing runs. The case is logged and
            // default(T) is returned, which is null for reference types and zero or false for
            // value types.
            Logs.Instance.addLogEntry("No dispatcher found ! (possible during shutdown)", 1);
            return default(T);
        }

        /// <summary>
        /// Returns the login to use, "anonymous" when none is given
        /// </summary>
        public static string getAnonymousLoginTranslation(string login)
        {
            // Null and empty logins both become the literal anonymous; anything else, even
            // whitespace, is passed through unchanged.
            if (String.IsNullOrEmpty(login))
            {
                return "anonymous";
            }
            return login;
        }

        /// <summary>
        /// Returns the password to use, an anonymous one when none is given
        /// </summary>
        public static string getAnonymousPasswordTranslation(string password)
        {
            // A null or empty password is replaced by a fixed fallback string; any other value is
            // returned as given.
            if (String.IsNullOrEmpty(password))
            {
                return "janeDoe@contoso.com";
            }
            return password;
        }

        /// <summary>
        /// Refreshes recursively the text boxes of a panel from their bound sources
        /// </summary>
        public static void clearAllBindings(Panel basePanel)
        {
            // Walks the panel tree and calls UpdateTarget on each TextBox, which reads the bound
            // source value back into the Text property and discards unsaved edits in the box. The
            // walk goes into nested panels, a GroupBox whose content is a Panel, and the main
            // panel of an IPAddressField. Other elements are ignored.
            foreach (UIElement child in basePanel.Children)
            {
                TextBox textBox = child as TextBox;
                if (textBox != null)
                {
                    // Every TextBox reached must have a Text binding. Without one,
                    // GetBindingExpression returns null and this call throws
                    // NullReferenceException.
                    textBox.GetBindingExpression(TextBox.TextProperty).UpdateTarget();
                    continue;
                }
                Panel panel = child as Panel;
                if (panel != null)
                {
                    clearAllBindings(panel);
                    continue;
                }
                GroupBox groupBox = child as GroupBox;
                if (groupBox != null)
                {
                    Panel content = groupBox.Content as Panel;
                    // A GroupBox whose content is not a Panel yields null here, and the recursive
                    // call then fails when it reads Children.
                    clearAllBindings(content);
                    continue;
                }
                IPAddressField ipField = child as IPAddressField;
                if (ipField != null)
                {
                    // The text boxes inside an IPAddressField are reached only through its
                    // mainPanel.
                    clearAllBindings(ipField.mainPanel);
                }
            }
        }

        /// <summary>
        /// Synchronous UI Execution
        /// </summary>
        /// <param name="dlg">Graphical function to execute</param>
        public static void SynchronousUIThreadExecution(Delegate dlg)
        {
            if (System.Windows.Application.Current != null)
            {
                // Invoke blocks the calling thread until the delegate has run at Normal priority.
                // Without an Application the call only logs, so callers cannot tell that the work
                // was skipped.
                System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, dlg);
                return;
            }
            Logs.Instance.addLogEntry("No dispatcher found ! (possible during shutdown)", 1);
        }

        /// <summary>
        /// Asynchronous UI Execution
        /// </summary>
        /// <param name="p">Priority of execution</param>
        /// <param name="dlg">Graphical function to execute</param>
        public static void UIThreadExecution(System.Windows.Threading.DispatcherPriority p, Delegate dlg)
        {
            if (System.Windows.Application.Current != null)
            {
                
                // BeginInvoke queues the delegate at the given priority and returns at once. The
                // caller does not wait, and any exception is raised on the UI thread, not here.
                System.Windows.Application.Current.Dispatcher.BeginInvoke(p, dlg);
            }
            else //When closing the app, the App.Current may be null - it is ignored so
            {
                // In the shutdown case the delegate is dropped and only a log entry remains.
                Logs.Instance.addLogEntry("No dispatcher found ! (possible during shutdown)", 1);
            }
        }

        /// <summary>
        /// Attempts to send a message from the aftersales email address.
        /// </summary>
        /// <param name="content"></param>
        public static void trySendAftersalesMail(string content)
        {
            using (MailMessage mail = new MailMessage("aftersales@mail.example", "aftersales@mail.example"))
            {
                mail.Subject = "testing message";
                mail.Body = content;
                mail.CC.Add("aftersales@mail.example");
                mail.Attachments.Add(new Attachment("c:\\filename.txt"));
                using (SmtpClient client = new SmtpClient("smtp.mail.example", 587))
                {
                    client.Credentials = new System.Net.NetworkCredential("aftersales@mail.example", "<SMTP_PASSWORD>", "");
                    client.EnableSsl = true;
                    client.Send(mail);
                }
            }
        }

        /// <summary>
        /// Converts a UnitValue to a destination unit. Raises an exception if the
        /// destination cathegory does not match with the original one. A simple ToString()
        /// should be used if the two are the same.
        /// </summary>
        /// <param name="val"></param>
        /// <param name="destUnit"></param>
        /// <returns></returns>
        public static int ConvertToUnit(UnitValue val, Unit destUnit)
        {
            // Delegates with precision 0; Convert.ToInt32 then only changes the type of an already
            // whole value.
            return Convert.ToInt32(ConvertToUnit(val, destUnit, 0));
        }

        /// <summary>
        /// Converts a UnitValue to a destination unit. Raises an exception if the
        /// destination cathegory does not match with the original one. A simple ToString()
        /// should be used if the two are the same.
        /// </summary>
        /// <param name="precision">The limit number of decimals to keep (rounding done if necessary)</param>
        /// <returns></returns>
        public static double ConvertToUnit(UnitValue val, Unit destUnit, ushort precision)
        {
            if (destUnit == null || val == null || destUnit.myCathegory != val.unit.myCathegory)
            {
                throw new Exception("Unable to convert value to destination unit!");
            }
            // The factor is the destination multiply factor over the source one. Example: 1234
            // stored with factor 10 and converted to a unit with factor 1 gives 1234 × 0.1 =
            // 123.4.
            double conversionFactor = destUnit.myMultiplyFactor / val.unit.myMultiplyFactor;
            //In order to avoid pile-ups pattern, the value is rounded directly after the conversion
            double ret = val.axisPosition * conversionFactor;
            // The value is rounded first to one decimal and then to the requested precision, both
            // with Math.Round's default round-half-to-even. A precision above 1 therefore keeps no
            // extra digits, and 2.46 becomes 2.5 and then 2 at precision 0.
            ret = Math.Round(ret, 1);
            return Math.Round(ret, (int)precision);
        }

        /// <summary>
        /// Converts a DoseValue to a destination unit. Raises an exception if the
        /// destination cathegory does not match with the original one. A simple ToString()
        /// should be used if the two are the same.
        /// </summary>
        /// <returns></returns>
        public static int ConvertToUnit(DoseValue val, Unit areaDestUnit, Unit doseDestUnit)
        {
            if (doseDestUnit == null || areaDestUnit == null || val == null || doseDestUnit.myCathegory != val.doseUnit.myCathegory || areaDestUnit.myCathegory != val.areaUnit.myCathegory)
            {
                throw new Exception("Unable to convert dose value to destination unit!");
            }
            // Dose and area are scaled separately and multiplied together. Example: 50 with a dose
            // ratio of 10 and an area ratio of 0.01 gives 50 × 10 × 0.01 = 5. Halves round to
            // even, so 2.5 gives 2.
            double doseRatio = doseDestUnit.myMultiplyFactor / val.doseUnit.myMultiplyFactor;
            double areaRatio = areaDestUnit.myMultiplyFactor / val.areaUnit.myMultiplyFactor;
            return Convert.ToInt32(Math.Round(val.value * doseRatio * areaRatio));
        }

        /// <summary>
        /// Deletes a directory and all its content (subdirectories included) given its path
        /// </summary>
        /// <param name="path"></param>
        public static void deleteDirectoryRecursively(string path)
        {
            // Works depth first: subdirectories are emptied and removed before this directory's
            // files, and the directory itself goes last, because Directory.Delete without the
            // recursive flag needs it empty. A failure is reported through IOOperationFailed and
            // stops the walk with part of the tree already gone.
            string[] directories = Directory.GetDirectories(path);
            foreach (string directory in directories)
            {
                deleteDirectoryRecursively(directory);
            }

            string[] files = Directory.GetFiles(path);
            foreach (string file in files)
            {
                deleteFile(file);
            }

            deleteDirectory(path);
        }

        /// <summary>
        /// Returns Platinumview's directory in Unicode (works for custom chars)
        /// </summary>
        public static string getCurrentDirectory()
        {
            // Uses the executing assembly's file location, so the result is the folder of the
            // application binary whatever the process working directory is.
            Assembly assembly = Assembly.GetExecutingAssembly();
            string codeBase = assembly.Location;
            return Path.GetDirectoryName(codeBase);
        }

        /// <summary>
        /// Deletes a directory and all its content (subdirectories included) given its path
        /// filesExceptions are an array of custom pathes that are reserved for some purpose (log files for supervision etc.)
        /// </summary>
        /// <param name="path"></param>
        public static void deleteDirectoryRecursively(string path, HashSet<string> filesExceptions)
        {
            string[] directories = Directory.GetDirectories(path);
            foreach (string directory in directories)
            {
                // The same exception set is passed down, so protected files are honoured at every
                // depth.
                deleteDirectoryRecursively(directory, filesExceptions);
            }

            string[] files = Directory.GetFiles(path);
            foreach (string file in files)
            {
                // Exceptions are compared with the full paths returned by GetFiles, using the
                // set's own comparer. Entries must be written the same way, including letter case
                // with the default comparer.
                if (!filesExceptions.Contains(file))
                {
                    deleteFile(file);
                }
            }
            // A directory that holds a kept file, or a subdirectory kept for that reason, is not
            // empty and survives, so every ancestor of a protected file stays in place.
            if (IsDirectoryEmpty(path))
            {
                deleteDirectory(path);
            }
        }

        /// <summary>
        /// Returns true when a given directory is empty
        /// </summary>
        public static bool IsDirectoryEmpty(string path)
        {
            // Any stops at the first entry, so a large directory is not enumerated completely.
            return !Directory.EnumerateFileSystemEntries(path).Any();
        }
        /// <summary>
        /// Wrapper for Directory.delete in order to handle I/O exceptions
        /// </summary>
        /// <param name="path"></param>
        public static void deleteDirectory(string path)
        {
            try
            {
                Directory.Delete(path);
            }
            catch (Exception e)
            {
                // throw; rethrows the original exception with its stack trace once the App has
                // been told, so callers still see the failure.
                IOOperationFailed(e);
                throw;
            }
        }
        /// <summary>
        /// Wrapper for File.WriteAllText in order to handle I/O exceptions
        /// </summary>
        /// <param name="path"></param>
        public static void writeAllText(string path, string text)
        {
            try
            {
                File.WriteAllText(path, text);
            }
            catch (Exception e)
            {
                IOOperationFailed(e);
                throw;
            }
        }

        /// <summary>
        /// Returns a linked list containing available angles for a scan
        /// </summary>
        public static PlatinumLinkedList<ushort> getScanAngles()
        {
            App app = (App)System.Windows.Application.Current;
            ushort maximumLimit = 80;
            if (!Convert.ToBoolean(app.settings.hasLongitudinal))
            {
                //No longitudinal detector : the maximum scan angle needs to be reduced due
                //to the maximum column speed
                maximumLimit = 80;
            }

            PlatinumLinkedList<ushort> ret = new PlatinumLinkedList<ushort>();
            // The list holds every whole angle from 8 to 80 inclusive, 73 entries in ascending
            // order.
            for (ushort k = 8; k <= maximumLimit; k++)
            {
                ret.AddLast(k);
            }
            return ret;
        }

        /// <summary>
        /// Returns the distance travelled by the column for a given scan angle
        /// </summary>
        private static double getColumnDistance(double angle, ushort focal, ushort TOD)
        {
            App appWindow = (App)System.Windows.Application.Current;
            // Gives the length the column travels for a scan: 2 × tan(angle / 2) × (focal −
            // distanceST − TOD). Example: angle 40, focal 1150, distanceST 100 and TOD 50 give 2 ×
            // 0.364 × 1000 ≈ 728, in the same unit as focal.
            double distanceAngle = Math.Tan(degreesToRadians(angle / 2.0));
            return (2.0 * distanceAngle * ((double)focal - Convert.ToDouble(appWindow.settings.distanceST) - (double)TOD));
        }

        /// <summary>
        /// Gets a list of possible angles given a specified mAs and focal.
        /// </summary>
        public static PlatinumLinkedList<ushort> getScanAngles(double duration, ushort focal, ushort TOD)
        {
            PlatinumLinkedList<ushort> ret = new PlatinumLinkedList<ushort>();
            App appWindow = (App)System.Windows.Application.Current;
            PlatinumLinkedList<ushort> angles = getScanAngles();
            // The bounds come from the full angle list, so with that list they are 8 and 80.
            ushort maxBoundary = angles.Last();
            ushort minBoundary = angles.First();
            ushort realMaxBoundary = maxBoundary;
            //By checking the duration from the higher angle to the lowest
            //we get the minimum angle that gives us the result
            for (ushort i = maxBoundary; i > minBoundary; i--)
            {
                // Walks down from the largest angle and stops at the first angle whose time list
                // contains the exact duration. The comparison is exact on doubles. It works
                // because getScanTimes rounds each step to one decimal, so the duration should
                // come from such a list too. The minimum angle itself is never tested, and when no
                // angle matches the whole range up to the maximum is returned.
                PlatinumLinkedList<double> possibleDurations = getScanTimes(i, focal, TOD);
                if (possibleDurations.Contains(duration))
                {
                    realMaxBoundary = i;
                    break;
                }
            }
            // The result is every whole angle from the minimum up to the matched angle inclusive;
            // focal and TOD only affect which angle matches.
            for (ushort j = minBoundary; j <= realMaxBoundary; j++)
            {
                ret.AddLast(j);
            }
            return ret;
        }

        /// <summary>
        /// Gets a list of available times in seconds given a specified angle and focal
        /// </summary>
        public static PlatinumLinkedList<double> getScanTimes(ushort angle, ushort focal, ushort TOD)
        {
            PlatinumLinkedList<double> ret = new PlatinumLinkedList<double>();
            App appWindow = (App)System.Windows.Application.Current;
            UnitValue ramp = TableService.Instance.getTableCalibration().variousCalibration.TomoRampSpeed;
            // Without a ramp speed in the table calibration the list stays empty.
            if (ramp != null)
            {
                // The ramp is divided by its unit factor. The longest exposure is the integration
                // time minus the ramp, made whole by Convert.ToUInt32 and divided by 1000 to three
                // decimals: 5000 and 200 give 4.8. A difference below −0.5 makes Convert.ToUInt32
                // throw OverflowException. The column time that follows is the distance over
                // MaxColumnSpeed plus 0.05, rounded to one decimal: 728 / 200 = 3.64, plus 0.05
                // gives 3.69, so 3.7.
                double rampValue = ramp.axisPosition / ramp.unit.myMultiplyFactor;

                //APR SW will kill the exposure 100ms before the end of each move so we add this time
                double maxExposureTime = Math.Round((Convert.ToUInt32(appWindow.settings.MaximumDetectorIntegrationTime - rampValue)) / 1000.0, 3);
                //Convert to seconds
                //Time between two step moves (in seconds) - time ~= angle * focal  
                //Theoretical time acccording to the calculated limit angle
                double maximumColumnTime = getColumnDistance(angle, focal, TOD) / Convert.ToDouble(appWindow.settings.MaxColumnSpeed);
                //Print the ceil of the result and add a small time buffer
                maximumColumnTime = Math.Round(maximumColumnTime + 0.05, 1, MidpointRounding.ToEven);

                //Time for a SOD bow-tie calculation - center step time (+ between step time when not the bow tie residual time)
                double deltaAngle = 0.25;
                // The bow-tie time takes the column distance at the full angle and at the angle
                // narrowed by 0.25 on each side. It halves the difference, turns that into time at
                // MaxColumnSpeed, scales it by angle / 0.25 steps, then adds 0.05 and rounds to
                // one decimal. Example: angle 40 with a distance term of 1000 and speed 200 gives
                // (727.9 − 718.1) / 2 = 4.94, 0.0247 per step, × 160 = 3.95, so 4.0.
                double smallAngle = ((double)angle - (2.0 * deltaAngle));
                double bowTieDistance = (getColumnDistance(angle, focal, TOD) - getColumnDistance(smallAngle, focal, TOD)) / 2.0;
                double distanceTime = bowTieDistance / Convert.ToDouble(appWindow.settings.MaxColumnSpeed);
                double bowTieTime = distanceTime * ((double)angle / deltaAngle);
                //Print the ceil of the result and add a small time buffer
                bowTieTime = Math.Round(bowTieTime + 0.05, 1, MidpointRounding.ToEven);

                // The list starts at the column time, or at the bow-tie time when
                // PositiveTiltingClockwise is set, and ends at the maximum exposure time.
                double minBoundary = maximumColumnTime;
                //If the scan starts from higher angles
                if (Convert.ToBoolean(appWindow.settings.PositiveTiltingClockwise))
                {
                    minBoundary = bowTieTime;
                }
                // Each step is rounded to one decimal so that repeated additions of 0.1 stay
                // exactly comparable. A start of 3.7 and a maximum of 4.8 give 3.7, 3.8 … 4.8, and
                // a start above the maximum gives an empty list.
                for (double i = minBoundary; i <= maxExposureTime; i = Math.Round(i + 0.1, 1))
                {
                    ret.AddLast(i);
                }
            }
            return ret;
        }

        /// <summary>
        /// Given the visual settings, returns the collimator filters that can be displayed on "other" buttons in the main screen
        /// </summary>
        /// <returns></returns>
        public static HashSet<string> getCollimatorFiltersSelectables(VariousSettings setts)
        {
            HashSet<string> ret = new HashSet<string>();

            // Each of the four filter settings whose text is not 0 is added as text. Equal filters
            // collapse into one entry because the result is a set, and a null setting throws on
            // ToString.
            if (!setts.zeroColFilter.ToString().Equals("0"))
            {
                ret.Add("" + setts.zeroColFilter);
            }
            if (!setts.oneColFilter.ToString().Equals("0"))
            {
                ret.Add("" + setts.oneColFilter);
            }
            if (!setts.twoColFilter.ToString().Equals("0"))
            {
                ret.Add("" + setts.twoColFilter);
            }
            if (!setts.threeColFilter.ToString().Equals("0"))
            {
                ret.Add("" + setts.threeColFilter);
            }

            return ret;
        }

        /// <summary>
        /// Returns the MD5 Hash for a given string
        /// </summary>
        /// <param name="pass"></param>
        /// <returns></returns>
        public static string getMD5Hash(string pass)
        {
            using (System.Security.Cryptography.MD5 md5Hash = System.Security.Cryptography.MD5.Create())
            {
                byte[] data = md5Hash.ComputeHash(Encoding.UTF8.GetBytes(pass));
                StringBuilder sBuilder = new StringBuilder();
                for (int i = 0; i < data.Length; i++)
                {
                    sBuilder.Append(data[i].ToString());
                }
                return sBuilder.ToString();
            }
        }

        /// <summary>
        /// Corresponding table between an ID as string and an int
        /// </summary>
        public static int getImagerTypeCorrespondance(string id)
        {
            // 0 = FD (base), 1 = FD PLUS, 2 = DPR
            if (id.Equals("base"))
            {
                return 0;
            }
            else if (id.Equals("flash"))
            {
                return 1;
            }
            else if (id.Equals("eol"))
            {
                return 2;
            }
            // Any other id, including an empty string, maps to 0 like base. The comparisons are
            // exact and case-sensitive, and a null id throws NullReferenceException on the first
            // Equals.
            return 0;
        }

        /// <summary>
        /// Wrapper for Directory.CreateDirectory in order to handle I/O exceptions
        /// </summary>
        public static DirectoryInfo createDirectory(string path)
        {
            try
            {
                // Directory.CreateDirectory also creates missing parent folders, and returns the
                // existing directory without error when it is already there.
                return Directory.CreateDirectory(path);
            }
            catch (Exception e)
            {
                IOOperationFailed(e);
                throw;
            }
        }

        /// <summary>
        /// Finds in an FTP tree a filename that begins by a determined string
        /// </summary>
        public static string findFileName(string nameBeginsWith, FTPDirectory root)
        {
            // Searches depth first in list order: a directory's files are checked before any of
            // its subdirectories, and the first name that starts with the prefix wins. The tree
            // must already be loaded, for example by getDirectoryTree, and an empty string means
            // no match.
            foreach (string fileNameOther in root.fileNames)
            {
                if (fileNameOther.StartsWith(nameBeginsWith))
                {
                    return fileNameOther;
                }
            }

            foreach (FTPDirectory subDirectory in root.subDirectories)
            {
                // A subdirectory's result counts only when it is non-empty, so the search goes on
                // past branches without a match.
                string found = findFileName(nameBeginsWith, subDirectory);
                if (!String.IsNullOrEmpty(found))
                {
                    return found;
                }
            }

            return "";
        }

        /// <summary>
        /// Creates a new FTP web request for a given uri request
        /// </summary>
        public static FtpWebRequest getFTP(Uri uri, string method, string ftpUserID, string ftpPassword, bool passive, bool usesSSL, int totalFileProcessingTimeout)
        {
            // Binary mode keeps bytes unchanged, and KeepAlive reuses the control connection
            // between requests. ConnectionLimit 1 on the service point makes requests to the same
            // server queue on a single connection. The one timeout, in milliseconds, covers both
            // getting the response and each stream read or write.
            FtpWebRequest ftpReq = (FtpWebRequest)FtpWebRequest.Create(uri);
            ftpReq.UseBinary = true;
            ftpReq.Credentials = new NetworkCredential(ftpUserID, ftpPassword);
            ftpReq.Method = method;
            ftpReq.KeepAlive = true;
            ftpReq.EnableSsl = usesSSL;
            ftpReq.ServicePoint.ConnectionLimit = 1;
            ftpReq.UsePassive = passive;
            ftpReq.Timeout = totalFileProcessingTimeout;
            ftpReq.ReadWriteTimeout = totalFileProcessingTimeout;
            return ftpReq;
        }

        /// <summary>
        /// Deconnects from the FTP given the ftp settings used to connect
        /// </summary>
        public static bool closeFTPConnection(string ftpServerIP, ushort ftpPort, string ftpUserID, string ftpPassword, bool passive, bool usesSSL)
        {
            FtpWebResponse response = null;
            try
            {
                string requestPrefix = "ftp://" + ftpServerIP + ":" + ftpPort + "/";
                Uri uri = new Uri(requestPrefix);
                if (uri.Scheme != Uri.UriSchemeFtp)
                {
                    return false;
                }
                FtpWebRequest ftpRequest = getFTP(uri, WebRequestMethods.Ftp.ListDirectory, ftpUserID, ftpPassword, passive, usesSSL, 5000);
                // With KeepAlive false the control connection closes once this listing completes,
                // and that is how the session is ended; the listing content is never read.
                ftpRequest.KeepAlive = false;
                //Quit the FTP
                response = (FtpWebResponse)ftpRequest.GetResponse();
                return true;
            }
            catch (Exception e)
            {
                // Failures are logged with the server address and rethrown; the response is still
                // closed in finally.
                Logs.Instance.addLogEntry("Could not close FTP connection from " + ftpServerIP + " - " + getEntireExceptionMessage(e), 1);
                throw;
            }
            finally
            {
                if (response != null)
                {
                    response.Close();
                }
            }
        }

        /// <summary>
        /// Recursively gets the directory tree from an FTP connection. Directories and files within a directory (non-recursive)
        /// are also stored from server to client.
        /// </summary>
        /// <returns></returns>
        public static FTPDirectory getDirectoryTree(string ftpUserID, string ftpPassword, string ftpServerIP, string dirSuffix, ushort ftpPort, HashSet<string> directoriesToExclude, bool passive, bool usesSSL, bool recursive)
        {
            FTPDirectory ret = new FTPDirectory();
            // The node is named after the last path segment, so the root, with an empty suffix,
            // gets an empty name.
            string[] splittedPath = dirSuffix.Split('/');
            ret.directoryName = splittedPath.Last();
            LinkedList<string> allFiles = new LinkedList<string>();
            WebResponse response = null;
            StreamReader reader = null;
            try
            {
                string requestPrefix = "ftp://" + ftpServerIP + ":" + ftpPort + "/" + dirSuffix;
                FtpWebRequest ftpRequest;
                //First, get the directories using LIST
                Uri uri = new Uri(requestPrefix);
                // First pass: LIST returns detail lines, kept only to tell files from directories.
                // Empty lines and . and .. are skipped.
                ftpRequest = getFTP(uri, WebRequestMethods.Ftp.ListDirectoryDetails, ftpUserID, ftpPassword, passive, usesSSL, 5000);
                response = ftpRequest.GetResponse();
                reader = new StreamReader(response.GetResponseStream());
                string line = reader.ReadLine();
                while (line != null)
                {
                    if (!String.IsNullOrEmpty(line) && !line.Equals(".") && !line.Equals(".."))
                    {
                        allFiles.AddLast(line);
                    }
                    line = reader.ReadLine();
                }
                // Closed here because reader and response are reused for the second request, and
                // the finally block only reaches the last pair.
                reader.Close();
                response.Close();

                //Get all files through NLST
                ftpRequest = getFTP(uri, WebRequestMethods.Ftp.ListDirectory, ftpUserID, ftpPassword, passive, usesSSL, 5000);
                // Second pass: NLST returns bare names. Each name is matched against the LIST
                // lines that end with a space plus that name. A matching line that starts with d
                // (Unix style) or contains <DIR> (Windows style) makes the entry a subdirectory,
                // otherwise it is a file. Each matching detail line adds one entry, and names
                // absent from LIST are dropped.
                response = ftpRequest.GetResponse();
                reader = new StreamReader(response.GetResponseStream());
                line = reader.ReadLine();
                while (line != null)
                {
                    if (!String.IsNullOrEmpty(line) && !line.Equals(".") && !line.Equals(".."))
                    {
                        foreach (string lineOtherA in allFiles)
                        {
                            if (lineOtherA.EndsWith(" " + System.IO.Path.GetFileName(line)))
                            {
                                splittedPath = line.Split('/');
                                if (lineOtherA.ElementAt(0) == 'd' || lineOtherA.Contains("<DIR>"))
                                {
                                    FTPDirectory newDir = new FTPDirectory();
                                    newDir.directoryName = splittedPath.Last();
                                    ret.subDirectories.AddLast(newDir);
                                }
                                else
                                {
                                    ret.fileNames.AddLast(System.IO.Path.GetFileName(splittedPath.Last()));
                                }
                            }
                        }
                    }
                    line = reader.ReadLine();
                }

                // A non-recursive call stops here with one level of names. In recursive mode each
                // subdirectory is replaced by its own fully listed tree, reached through the
                // parent suffix plus the name. A name in the exclusion set is matched at any depth
                // and kept as a leaf with no children.
                if (recursive)
                {
                    //Recursively get files and directories from inside the directories
                    LinkedList<FTPDirectory> subDirs = new LinkedList<FTPDirectory>();
                    foreach (FTPDirectory dir in ret.subDirectories)
                    {
                        if (!directoriesToExclude.Contains(dir.directoryName))
                        {
                            string nextPath = dir.directoryName;
                            if (!String.IsNullOrEmpty(dirSuffix))
                            {
                                nextPath = dirSuffix + "/" + dir.directoryName;
                            }
                            FTPDirectory subDirs2 = getDirectoryTree(ftpUserID, ftpPassword, ftpServerIP, nextPath, ftpPort, directoriesToExclude, passive, usesSSL, recursive);
                            subDirs.AddLast(subDirs2);
                        }
                        else
                        {
                            subDirs.AddLast(dir);
                        }
                    }

                    // The list is rebuilt rather than changed inside the foreach above, which
                    // would break that enumeration.
                    ret.subDirectories = new LinkedList<FTPDirectory>();
                    foreach (FTPDirectory dir in subDirs)
                    {
                        ret.subDirectories.AddLast(dir);
                    }
                }
                return ret;
            }
            catch (Exception e)
            {
                // The log names the directory and port, not the server. Because every recursion
                // level has this handler, a failure deep in the tree is logged once per level on
                // its way up.
                Logs.Instance.addLogEntry("Could not list files from " + ret.directoryName + ":" + ftpPort + " - " + getEntireExceptionMessage(e), 1);
                throw;
            }
            finally
            {
                // Closing again here covers failures between the two passes and during recursion.
                if (reader != null)
                {
                    reader.Close();
                }
                if (response != null)
                {
                    response.Close();
                }
            }
        }

        /// <summary>
        /// Deletes an FTP file
        /// </summary>
        public static void deleteFTPFile(string file, string ftpServerIP, ushort ftpPort, string ftpUserID, string ftpPassword, bool passive, bool usesSSL)
        {
            FtpWebResponse response = null;
            try
            {
                string requestPrefix = "ftp://" + ftpServerIP + ":" + ftpPort + "/" + file;
                Uri uri = new Uri(requestPrefix);
                if (uri.Scheme != Uri.UriSchemeFtp)
                {
                    System.Console.WriteLine("Unable to delete FTP file " + file);
                    Logs.Instance.addLogEntry("Unable to delete FTP file " + file + " - not a correct FTP uri!", 1);
                    throw new Exception("Unable to delete FTP file " + file + " - not a correct FTP uri!");
                }

                try
                {
                    bool fileExists = false;
                    // Existence is checked against the non-recursive root listing by exact name
                    // equality, so the check can pass only for a bare name at the server root.
                    // When it fails, the method returns without sending any delete request.
                    FTPDirectory root = getDirectoryTree(ftpUserID, ftpPassword, ftpServerIP, "", ftpPort, new HashSet<string>(), passive, usesSSL, false);
                    foreach (string fileExisting in root.fileNames)
                    {
                        if (fileExisting.Equals(file))
                        {
                            fileExists = true;
                        }
                    }
                    if (!fileExists)
                    {
                        //No file to delete
                        return;
                    }
                }
                catch (Exception)
                {
                    // A listing failure is logged as a communication error and rethrown unchanged.
                    System.Console.WriteLine("Unable to communicate with the FTP server!");
                    Logs.Instance.addLogEntry("Unable to communicate with the FTP server!", 1);
                    throw;
                }

                try
                {
                    // Only status 250 counts as success. Any other status is logged and thrown as
                    // a plain Exception, which the WebException handler below does not catch, so
                    // it is not logged a second time.
                    FtpWebRequest ftpRequest = getFTP(uri, WebRequestMethods.Ftp.DeleteFile, ftpUserID, ftpPassword, passive, usesSSL, 5000);
                    //A complete path is required here (absolute)
                    response = (FtpWebResponse)ftpRequest.GetResponse();
                    //File action completed (250)
                    if (!response.StatusCode.Equals(FtpStatusCode.FileActionOK))
                    {
                        System.Console.WriteLine("Unable to delete existing FTP file " + file + " - StatusCode : " + response.StatusDescription);
                        Logs.Instance.addLogEntry("Unable to delete existing FTP file " + file + " - StatusCode : " + response.StatusDescription, 1);
                        throw new Exception("Unable to delete existing FTP file " + file + " - StatusCode : " + response.StatusDescription);
                    }
                }
                catch (WebException e)
                {
                    System.Console.WriteLine("Unable to delete FTP file " + file + PlatinumTools.getEntireExceptionMessage(e));
                    Logs.Instance.addLogEntry("Could not delete " + file + " from " + ftpServerIP + " - " + getEntireExceptionMessage(e), 1);
                    throw;
                }
            }
            finally
            {
                if (response != null)
                {
                    response.Close();
                }
            }
        }

        /// <summary>
        /// After an acquisition is finished, a metadata text file is filled with several parameters. This file is converted into an xml
        /// file that is required for the reconstruction software.
        /// </summary>
        public static void convertMetadataToXML(string sourceFilePath, string destinationFilePath)
        {
            // Works in three stages, each logging its own message and rethrowing: parse every
            // metadata line into acquisitions, run the exam's own calculations, then write the
            // reconstruction XML.
            TomosExamData currentExam = new TomosExamData();
            //Parse each line of the metadata file
            try
            {
                using (StreamReader reader = new StreamReader(sourceFilePath))
                {
                    // The index counts every line, blank ones included, so an acquisition's id is
                    // its line number: with a blank third line, the next acquisition gets id 4.
                    uint index = 1;
                    string line = reader.ReadLine();
                    while (line != null)
                    {
                        if (!String.IsNullOrEmpty(line))
                        {
                            TomosAcquisition acq = getTomosAcquisitionData(line, index, currentExam.detectorTrans, currentExam.detectorLong);
                            currentExam.addAcquisition(acq);
                        }
                        line = reader.ReadLine(); ;
                        index++;
                    }
                }
            }
            catch (Exception e)
            {
                // Any parse failure aborts the whole conversion, and no XML is written.
                Logs.Instance.addLogEntry("Unable to read entire tomos.txt file - " + PlatinumTools.getEntireExceptionMessage(e), 1);
                throw;
            }

            try
            {
                // Runs only after all lines have been added, and the XML is written only when it
                // succeeds.
                currentExam.acquisitionComplete();
            }
            catch (Exception e)
            {
                Logs.Instance.addLogEntry("Unable to process calculations from the tomos.txt file - " + PlatinumTools.getEntireExceptionMessage(e), 1);
                throw;
            }

            //Write the xml file
            try
            {
                // Invariant culture keeps dots as decimal separators in every number written,
                // whatever the console's regional settings.
                System.Globalization.CultureInfo cultureInfo = System.Globalization.CultureInfo.InvariantCulture;
                App app = (App)System.Windows.Application.Current;
                // XmlTextWriter creates or overwrites the destination as indented UTF-8; disposing
                // it at the end of the block flushes and closes the file.
                using (XmlTextWriter writer = new XmlTextWriter(destinationFilePath, Encoding.UTF8))
                {
                    writer.Formatting = Formatting.Indented;
                    writer.WriteStartDocument();
                    writer.WriteStartElement("CalibrationGeometry");
                    writer.WriteStartElement("Comment");
                    // Records the App version and the tomosynthesis protocol revision ahead of the
                    // fixed beam, acquisition and reconstruction settings.
                    writer.WriteString("PlatinumviewVersion=" + app.Version + " DMSXml=" + app.TomosProtocolRevision);
                    writer.WriteEndElement();
                    writer.WriteStartElement("BeamType");
                    writer.WriteString("CONE_BEAM");
                    writer.WriteEndElement();
                    writer.WriteStartElement("AcquisitionType");
                    writer.WriteString("LINEAR_DMS");
                    writer.WriteEndElement();
                    writer.WriteStartElement("recoMethod");
                    writer.WriteString("FBP");
                    writer.WriteEndElement();
                    writer.WriteStartElement("doublePadding");
                    writer.WriteString("true");
                    writer.WriteEndElement();

                    // The rotation center and, later, the grid center both carry the exam
                    // isocentre as X Y Z.
                    writer.WriteStartElement("Rotation");
                    writer.WriteStartElement("center");
                    writer.WriteString(currentExam.isocentreX.ToString(cultureInfo) + " " + currentExam.isocentreY.ToString(cultureInfo) + " " + currentExam.isocentreZ.ToString(cultureInfo));
                    writer.WriteEndElement();
                    writer.WriteEndElement();

                    writer.WriteStartElement("XRay");
                    writer.WriteStartElement("sources");
                    foreach (TomosAcquisition acq in currentExam.getAcquisitions())
                    {
                        writer.WriteStartElement("source");
                        // No attributes are zero based while acquisition ids start at 1.
                        // Acquisition 12 is written as No 11, and its files become im_0012.dcm and
                        // ref_0012.dcm through the four-digit format.
                        writer.WriteAttributeString("No", "" + (acq.id - 1));
                        // Each source position is 0, the acquisition's column position and its
                        // focal position.
                        writer.WriteString("0" + " " + acq.columnPosition.ToString(cultureInfo) + " " + acq.focalPosition.ToString(cultureInfo));
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                    // kV comes from the exam, while the kV range and polynomial coefficients are
                    // fixed text written as is.
                    writer.WriteStartElement("kevp");
                    writer.WriteString(currentExam.kV.ToString(cultureInfo));
                    writer.WriteEndElement();
                    writer.WriteStartElement("kvPolynomial");
                    writer.WriteStartElement("kvRange");
                    writer.WriteString("50 110");
                    writer.WriteEndElement();
                    writer.WriteStartElement("coeffs");
                    writer.WriteString("1.8687e-05 -1.6022e-03 7.17025e-02 -1.5644");
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement("milliampseconds");
                    foreach (TomosAcquisition acq in currentExam.getAcquisitions())
                    {
                        writer.WriteStartElement("mas");
                        writer.WriteAttributeString("No", "" + (acq.id - 1));
                        // mAs is the same for every acquisition, because getTomosAcquisitionData
                        // copies it from the last radio parameters.
                        writer.WriteString(acq.mAs.ToString(cultureInfo));
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                    writer.WriteEndElement();

                    writer.WriteStartElement("Camera");
                    writer.WriteStartElement("references");
                    foreach (TomosAcquisition acq in currentExam.getAcquisitions())
                    {
                        writer.WriteStartElement("reference");
                        writer.WriteAttributeString("No", "" + (acq.id - 1));
                        // Each reference is the acquisition's transversal, longitudinal and height
                        // detector values, in that order.
                        writer.WriteString(acq.transDetectorOP.ToString(cultureInfo) + " " + acq.longDetectorOP.ToString(cultureInfo) + " " + acq.heightDetectorOP.ToString(cultureInfo));
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                    writer.WriteStartElement("horizontal");
                    writer.WriteString("1 0 0");
                    writer.WriteEndElement();
                    writer.WriteStartElement("vertical");
                    writer.WriteString("0 1 0");
                    writer.WriteEndElement();
                    writer.WriteStartElement("pixelWidth");
                    // Width takes the longitudinal pixel count and height the transversal one;
                    // totalWidth and totalHeight follow the same pairing.
                    writer.WriteString("" + currentExam.nbPixelsLong);
                    writer.WriteEndElement();
                    writer.WriteStartElement("pixelHeight");
                    writer.WriteString("" + currentExam.nbPixelsTrans);
                    writer.WriteEndElement();
                    writer.WriteStartElement("totalWidth");
                    writer.WriteString(currentExam.detectorLong.ToString(cultureInfo) ?? "");
                    writer.WriteEndElement();
                    writer.WriteStartElement("totalHeight");
                    writer.WriteString(currentExam.detectorTrans.ToString(cultureInfo) ?? "");
                    writer.WriteEndElement();
                    writer.WriteEndElement();


                    writer.WriteStartElement("Radios");
                    writer.WriteStartElement("files");
                    foreach (TomosAcquisition acq in currentExam.getAcquisitions())
                    {
                        writer.WriteStartElement("file");
                        writer.WriteAttributeString("No", "" + (acq.id - 1));
                        writer.WriteAttributeString("used", "true");
                        writer.WriteString("im_" + String.Format("{0:0000}", acq.id) + ".dcm");
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                    writer.WriteStartElement("rois");
                    foreach (TomosAcquisition acq in currentExam.getAcquisitions())
                    {
                        writer.WriteStartElement("roi");
                        writer.WriteAttributeString("No", "" + (acq.id - 1));
                        // The ROI is written as the four corners of one rectangle, (X1,Y1),
                        // (X2,Y1), (X2,Y2), (X1,Y2), and is the same for every acquisition.
                        writer.WriteString(currentExam.X1Roi + " " + currentExam.Y1Roi + " " + currentExam.X2Roi + " " + currentExam.Y1Roi + " " + currentExam.X2Roi + " " + currentExam.Y2Roi + " " + currentExam.X1Roi + " " + currentExam.Y2Roi);
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                    writer.WriteStartElement("useLog");
                    writer.WriteString("true");
                    writer.WriteEndElement();
                    writer.WriteStartElement("maskScheme");
                    writer.WriteString("varyingFile");
                    writer.WriteEndElement();
                    writer.WriteStartElement("maskFiles");
                    foreach (TomosAcquisition acq in currentExam.getAcquisitions())
                    {
                        writer.WriteStartElement("file");
                        writer.WriteAttributeString("No", "" + (acq.id - 1));
                        writer.WriteString("ref_" + String.Format("{0:0000}", acq.id) + ".dcm");
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                    writer.WriteStartElement("filter");
                    writer.WriteString("WELCH");
                    writer.WriteEndElement();
                    writer.WriteStartElement("filterApodisation");
                    writer.WriteString("0.7");
                    writer.WriteEndElement();
                    writer.WriteEndElement();

                    writer.WriteStartElement("Grid");
                    writer.WriteStartElement("rotation");
                    writer.WriteString("0.707106781186547 0 0.707106781186547 0");
                    writer.WriteEndElement();
                    writer.WriteStartElement("center");
                    writer.WriteString(currentExam.isocentreX.ToString(cultureInfo) + " " + currentExam.isocentreY.ToString(cultureInfo) + " " + currentExam.isocentreZ.ToString(cultureInfo));
                    writer.WriteEndElement();
                    writer.WriteStartElement("scale");
                    // Scale starts with volume_Z_pitch and resolution with nbCouchesSortieCalcul;
                    // each then gives the longitudinal value before the transversal one.
                    writer.WriteString(currentExam.volume_Z_pitch.ToString(cultureInfo) + " " + currentExam.detectorLongResolution.ToString(cultureInfo) + " " + currentExam.detectorTransResolution.ToString(cultureInfo));
                    writer.WriteEndElement();
                    writer.WriteStartElement("resolution");
                    writer.WriteString(currentExam.nbCouchesSortieCalcul.ToString(cultureInfo) + " " + currentExam.collimatorNYLong.ToString(cultureInfo) + " " + currentExam.collimatorNXTrans.ToString(cultureInfo));
                    writer.WriteEndElement();
                    writer.WriteEndElement();

                    writer.WriteStartElement("table");
                    writer.WriteStartElement("tilt");
                    // Tilt is converted to degrees with one decimal and the TID to whole
                    // millimetres, and the grid flag is written as 0 or 1.
                    writer.WriteString((PlatinumTools.ConvertToUnit(currentExam.tableTilt, Units.Instance.degrees, 1)).ToString(cultureInfo));
                    writer.WriteEndElement();
                    writer.WriteStartElement("grid");
                    writer.WriteString(Convert.ToByte(currentExam.isGridUsed) + "");
                    writer.WriteEndElement();
                    writer.WriteStartElement("calibration");
                    // calibration holds the exam type text from PlatinumIDs.TomosExamTypes, and
                    // reference the exam's calibration reference.
                    writer.WriteString(PlatinumIDs.TomosExamTypes.getTomosExamType(currentExam.examType));
                    writer.WriteEndElement();
                    writer.WriteStartElement("reference");
                    writer.WriteString(currentExam.calibrationReference);
                    writer.WriteEndElement();
                    writer.WriteStartElement("metal");
                    writer.WriteString(Convert.ToInt32(currentExam.metal).ToString(cultureInfo));
                    writer.WriteEndElement();
                    writer.WriteStartElement("binning_Z");
                    writer.WriteString("" + currentExam.volume_Z_binning);
                    writer.WriteEndElement();
                    writer.WriteStartElement("tid");
                    writer.WriteString((PlatinumTools.ConvertToUnit(currentExam.TID, Units.Instance.mm)).ToString(cultureInfo));
                    writer.WriteEndElement();
                    writer.WriteEndElement();

                    writer.WriteEndDocument();
                    System.Console.WriteLine("XML metadata file succesfully created");
                }
            }
            catch (Exception e)
            {
                // A failure while writing can leave a partly written file at the destination; it
                // is logged and rethrown.
                Logs.Instance.addLogEntry("Unable to write the xml metadata file " + destinationFilePath + " - " + getEntireExceptionMessage(e), 1);
                throw;
            }
        }

        /// <summary>
        /// Returns true if the dividend is a multiple of the divisor, the remainder being
        /// rounded to 10^(-5)
        /// </summary>
        public static bool isMultiple(double dividend, double divisor)
        {
            double result;
            // A zero divisor makes the result NaN, which never equals 0, so nothing counts as a
            // multiple of zero.
            if (divisor == 0.0)
            {
                result = double.NaN;
            }
            else
            {
                result = dividend / divisor;
                double originalResult = result;

                double truncResult = Math.Truncate(result);
                // The fractional part of the quotient times the divisor gives the remainder,
                // rounded to five decimals. Example: 7.5 and 2.5 give quotient 3 and remainder 0,
                // so true. 7 and 2 give 3.5 and remainder 0.5 × 2 = 1, so false.
                double wholeButOne = result - truncResult;
                result = wholeButOne * divisor;
                result = Math.Round(result, 5);
                // A negative quotient leaves a negative remainder, which is moved up by one
                // divisor when nonzero: −7 and 2 give −1, then 1, so false.
                if (originalResult < 0 && result != 0.0)
                {
                    result += divisor;
                }
            }
            return result == 0.0;
        }

        /// <summary>
        /// Creates a TomosAcquisition from the metadata file
        /// </summary>
        private static TomosAcquisition getTomosAcquisitionData(string line, uint nb, double transDetectorSize, double longDetectorSize)
        {
            // The constructor takes the longitudinal size first, the reverse of this method's
            // parameter order.
            TomosAcquisition a = new TomosAcquisition(longDetectorSize, transDetectorSize);
            try
            {
                // The metadata file writes decimals with a dot, whatever the console's culture.
                string[] values = line.Split('\t');
                // Fields are tab separated: column position, tube incidence, then detector
                // position. A line with fewer than three fields throws from ElementAt, and the
                // failure is logged before rethrowing.
                a.columnPosition = Convert.ToDouble(values.ElementAt(0), CultureInfo.InvariantCulture);
                a.tubeIncidence = Convert.ToDouble(values.ElementAt(1), CultureInfo.InvariantCulture);
                a.setDetectorPosition(Convert.ToDouble(values.ElementAt(2), CultureInfo.InvariantCulture));
                // Focal position and mAs are not in the line. They come from the current table
                // focal in millimetres and from the last radio parameters at conversion time, so
                // every acquisition in the file shares them.
                a.focalPosition = PlatinumTools.ConvertToUnit(TableService.Instance.getCurrentTablePositions().focal, Units.Instance.mm);
                a.mAs = CorrespondanceTables.Instance.lastRadioParameters.mAs;
                a.id = nb;
                return a;
            }
            catch (Exception e)
            {
                Logs.Instance.addLogEntry("Unable to read a line in the tomos.txt file - " + getEntireExceptionMessage(e), 1);
                throw;
            }
        }

        /// <summary>
        /// Sends an FTP file from a specific FTP source to a destination
        /// </summary>
        public static void sendFTPFile(string xmlFileSourcePath, string ftpServerIP, int ftpPort, string ftpUserID, string ftpPassword, bool passive, bool usesSSL)
        {
            FtpWebResponse response = null;
            try
            {
                // The file is uploaded to the server root under its own name; any folders in the
                // source path are dropped.
                string requestPrefix = "ftp://" + ftpServerIP + ":" + ftpPort + "/" + System.IO.Path.GetFileName(xmlFileSourcePath);
                Uri uri = new Uri(requestPrefix);
                if (uri.Scheme != Uri.UriSchemeFtp)
                {
                    System.Console.WriteLine("Unable to send FTP file " + xmlFileSourcePath);
                    Logs.Instance.addLogEntry("Unable to send FTP file " + xmlFileSourcePath + " - not a correct FTP uri!", 1);
                    throw new Exception("Unable to send FTP file " + xmlFileSourcePath + " - not a correct FTP uri!");
                }
                // Uploads use a 15-second timeout for both the request stream and the response.
                FtpWebRequest ftpRequest = getFTP(uri, WebRequestMethods.Ftp.UploadFile, ftpUserID, ftpPassword, passive, usesSSL, 15000);
                try
                {
                    using (StreamReader sr = new StreamReader(xmlFileSourcePath))
                    {
                        // The file is read as text and re-encoded as UTF-8 without a byte-order
                        // mark, so the bytes sent are the decoded text, and ContentLength matches
                        // that byte count.
                        byte[] fileContents = Encoding.UTF8.GetBytes(sr.ReadToEnd());
                        ftpRequest.ContentLength = fileContents.Length;

                        // The request stream must be closed before GetResponse, which the using
                        // block guarantees; GetResponse then completes the upload.
                        using (Stream reqStream = ftpRequest.GetRequestStream())
                        {
                            reqStream.Write(fileContents, 0, fileContents.Length);
                        }

                        // Success requires status 226. Anything else is logged and thrown as a
                        // plain Exception, which passes the WebException handler, and the response
                        // is still closed in finally.
                        response = (FtpWebResponse)ftpRequest.GetResponse();
                        //Closing data connection (226)
                        if (!response.StatusCode.Equals(FtpStatusCode.ClosingData))
                        {
                            System.Console.WriteLine("Unable to close data connection when sending FTP file " + xmlFileSourcePath + " - StatusCode : " + response.StatusDescription);
                            Logs.Instance.addLogEntry("Unable to close data connection when sending FTP file " + xmlFileSourcePath + " - StatusCode : " + response.StatusDescription, 1);
                            throw new Exception("Unable to close data connection when sending FTP file " + xmlFileSourcePath + " - StatusCode : " + response.StatusDescription);
                        }
                    }
                }
                catch (WebException e)
                {
                    System.Console.WriteLine("Could not send " + xmlFileSourcePath + " from " + ftpServerIP + ":" + ftpPort + " - " + getEntireExceptionMessage(e));
                    Logs.Instance.addLogEntry("Could not send " + xmlFileSourcePath + " from " + ftpServerIP + ":" + ftpPort + " - " + getEntireExceptionMessage(e), 1);
                    throw;
                }
            }
            finally
            {
                if (response != null)
                {
                    response.Close();
                }
            }
        }

        /// <summary>
        /// Downloads an FTP file from a specific FTP source to a destination
        /// </summary>
        public static void downloadFTPFile(string filePath, string ftpServerIP, int ftpPort, string ftpUserID, string ftpPassword, string destinationDirectory, bool passive, bool usesSSL)
        {
            FtpWebResponse response = null;
            try
            {
                string requestPrefix = "ftp://" + ftpServerIP + ":" + ftpPort + "/" + filePath;
                Uri uri = new Uri(requestPrefix);
                if (uri.Scheme != Uri.UriSchemeFtp)
                {
                    System.Console.WriteLine("Unable to download FTP file " + filePath);
                    Logs.Instance.addLogEntry("Unable to download FTP file " + filePath + " - not a correct FTP uri!", 1);
                    throw new Exception("Unable to download FTP file " + filePath + " - not a correct FTP uri!");
                }
                // Downloads use a 15-second timeout covering the first response and every block
                // read.
                FtpWebRequest ftpRequest = getFTP(uri, WebRequestMethods.Ftp.DownloadFile, ftpUserID, ftpPassword, passive, usesSSL, 15000);

                try
                {
                    // Any other first status is logged and thrown before the local file is
                    // created.
                    response = (FtpWebResponse)ftpRequest.GetResponse();
                    //Opening data connection (150) or Data already open (125)
                    if (!response.StatusCode.Equals(FtpStatusCode.OpeningData) && !response.StatusCode.Equals(FtpStatusCode.DataAlreadyOpen))
                    {
                        System.Console.WriteLine("Unable to open data connection when downloading FTP file " + filePath + " - StatusCode : " + response.StatusDescription);
                        Logs.Instance.addLogEntry("Unable to open data connection when downloading FTP file " + filePath + " - StatusCode : " + response.StatusDescription, 1);
                        throw new Exception("Unable to open data connection when downloading FTP file " + filePath + " - StatusCode : " + response.StatusDescription);
                    }
                }
                catch (WebException e)
                {
                    System.Console.WriteLine("Could not download " + filePath + " from " + ftpServerIP + ":" + ftpPort + " - " + getEntireExceptionMessage(e));
                    Logs.Instance.addLogEntry("Could not download " + filePath + " from " + ftpServerIP + ":" + ftpPort + " - " + getEntireExceptionMessage(e), 1);
                    throw;
                }

                //File is streamed by block of size "buffSize" in order to avoid using too much memory
                //Since files are big, it may take some time
                try
                {
                    using (Stream ftpStream = response.GetResponseStream())
                    {
                        // The local file is created or truncated in the destination directory
                        // under the remote file's name. It is then filled 2048 bytes at a time
                        // until Read returns 0, so memory use stays at one buffer.
                        using (Stream fileStream = new FileStream(destinationDirectory + "\\\\" + System.IO.Path.GetFileName(filePath), FileMode.Create))
                        {
                            int buffSize = 2048;
                            byte[] buff = new byte[buffSize];
                            int readInt = ftpStream.Read(buff, 0, buffSize);
                            while (readInt > 0)
                            {
                                fileStream.Write(buff, 0, readInt);
                                readInt = ftpStream.Read(buff, 0, buffSize);
                            }
                        }
                    }

                    //Closing data connection (226)
                    response = (FtpWebResponse)ftpRequest.GetResponse();
                    // Once the data stream is drained and closed, the status is checked again and
                    // must be 226. A different status leaves the written file in place and throws.
                    if (!response.StatusCode.Equals(FtpStatusCode.ClosingData))
                    {
                        System.Console.WriteLine("Unable to close data communication when downloading FTP file " + filePath + " - StatusCode : " + response.StatusDescription);
                        Logs.Instance.addLogEntry("Unable to close data communication when downloading FTP file " + filePath + " - StatusCode : " + response.StatusDescription, 1);
                        throw new Exception("Unable to close data communication when downloading FTP file " + filePath + " - StatusCode : " + response.StatusDescription);
                    }
                }
                catch (WebException e)
                {
                    System.Console.WriteLine("Could not download " + filePath + " from " + ftpServerIP + ":" + ftpPort + " - " + getEntireExceptionMessage(e));
                    Logs.Instance.addLogEntry("Could not download " + filePath + " from " + ftpServerIP + ":" + ftpPort + " - " + getEntireExceptionMessage(e), 1);
                    throw;
                }
            }
            finally
            {
                if (response != null)
                {
                    response.Close();
                }
            }
        }

        /// <summary>
        /// Copies a file (or gives a warning if the file doesn't exist)
        /// </summary>
        public static void copyFileToIfExists(FileInfo fi, DirectoryInfo path, bool overwrite)
        {
            try
            {
                // A missing source is skipped without any message. Only copy errors, such as an
                // existing target with overwrite false, are reported and rethrown.
                if (fi.Exists)
                {
                    fi.CopyTo(path.FullName + "\\" + fi.Name, overwrite);
                }
            }
            catch (Exception e)
            {
                IOOperationFailed(e);
                throw;
            }
        }

        /// <summary>
        /// Copies a file
        /// </summary>
        public static void copyFileTo(FileInfo fi, DirectoryInfo path, bool overwrite)
        {
            try
            {
                // The target is the directory path plus the source file's name, so the copy keeps
                // its name.
                fi.CopyTo(path.FullName + "\\" + fi.Name, overwrite);
            }
            catch (Exception e)
            {
                IOOperationFailed(e);
                throw;
            }
        }

        /// <summary>
        /// Copies a file
        /// </summary>
        public static void copyFileTo(FileInfo fi, string path, bool overwrite)
        {
            try
            {
                // Here path is the complete destination file path, not a directory.
                fi.CopyTo(path, overwrite);
            }
            catch (Exception e)
            {
                IOOperationFailed(e);
                throw;
            }
        }

        /// <summary>
        /// Copies a directory search recursively except if the source directory doesn't exist
        /// </summary>
        public static void copyDirectoryContentIfExists(DirectoryInfo source, DirectoryInfo target)
        {
            if (source.Exists)
            {
                // Only the top-level source is checked for existence; subdirectories go through
                // copyDirectoryContent. Files are always overwritten and existing target folders
                // are reused, so repeating the copy updates the target.
                if (!Directory.Exists(target.FullName))
                {
                    createDirectory(target.FullName);
                }

                // Copy each file into it’s new directory.
                foreach (FileInfo fi in source.GetFiles())
                {
                    copyFileTo(fi, Path.Combine(target.FullName, fi.Name), true);
                }

                // Copy each subdirectory.
                foreach (DirectoryInfo diSourceSubDir in source.GetDirectories())
                {
                    // CreateSubdirectory returns the existing subdirectory when it is already
                    // there, so repeated copies do not fail at this step.
                    DirectoryInfo nextTargetSubDir = createSubdirectory(target, diSourceSubDir.Name);
                    copyDirectoryContent(diSourceSubDir, nextTargetSubDir);
                }
            }
        }

        /// <summary>
        /// Copies a directory search recursively
        /// </summary>
        public static void copyDirectoryContent(DirectoryInfo source, DirectoryInfo target)
        {
            // The target is created when missing, so a fresh destination works. Unlike
            // copyDirectoryContentIfExists, a missing source throws from GetFiles.
            if (!Directory.Exists(target.FullName))
            {
                createDirectory(target.FullName);
            }

            // Copy each file into it’s new directory.
            foreach (FileInfo fi in source.GetFiles())
            {
                copyFileTo(fi, Path.Combine(target.FullName, fi.Name), true);
            }

            // Copy each subdirectory.
            foreach (DirectoryInfo diSourceSubDir in source.GetDirectories())
            {
                DirectoryInfo nextTargetSubDir = createSubdirectory(target, diSourceSubDir.Name);
                copyDirectoryContent(diSourceSubDir, nextTargetSubDir);
            }
        }

        /// <summary>
        /// Moves a file to a destination
        /// </summary>
        public static void moveFileTo(FileInfo fi, string destination)
        {
            try
            {
                // FileInfo.MoveTo fails when the destination already exists; that failure is
                // reported and rethrown like any other.
                fi.MoveTo(destination);
            }
            catch (Exception e)
            {
                IOOperationFailed(e);
                throw;
            }
        }

        /// <summary>
        /// Wrapper for File.Delete in order to handle I/O exceptions
        /// </summary>
        public static void deleteFile(string path)
        {
            try
            {
                // File.Delete does not throw when the file is absent, so a missing file is not an
                // error; a locked file or a missing permission is.
                File.Delete(path);
            }
            catch (Exception e)
            {
                IOOperationFailed(e);
                throw;
            }
        }

        /// <summary>
        /// Logs the entire stack-trace of an IO operation failure
        /// </summary>
        private static void IOOperationFailed(Exception e)
        {
            App app = (App)System.Windows.Application.Current;
            // Every file and directory wrapper in this class calls this before rethrowing, which
            // leaves the reporting to the App's IOOperationFailed.
            app.IOOperationFailed(e);
        }

        /// <summary>
        /// Wrapper for directoryInfo.CreateSubdirectory in order to handle I/O exceptions
        /// </summary>
        public static DirectoryInfo createSubdirectory(DirectoryInfo di, string path)
        {
            try
            {
                return di.CreateSubdirectory(path);
            }
            catch (Exception e)
            {
                IOOperationFailed(e);
                throw;
            }
        }

        /// <summary>
        /// Compares two collections as multisets: the same elements with the same counts, order
        /// ignored. Example: {a,a,b} against {a,b,b} counts a:2 and b:1, then decrements to a:1 and
        /// b:−1, and returns false at the final check.
        /// </summary>
        public static Boolean AreCollectionsEqual<T>(ICollection<T> foo, ICollection<T> bar)
        {
            //Step 1 - Create a Dictionary<T, int> holding each available objet alongs with their 
            //number of occurences in the collection foo
            Dictionary<T, int> dict = new Dictionary<T, int>();
            foreach (T item in foo)
            {
                // A null item in the first collection throws, because Dictionary keys cannot be
                // null.
                if (dict.ContainsKey(item))
                    dict[item]++;
                else
                    dict[item] = 1;
            }

            //Step 2 - Declare a List<T> containing all unique T objects as keys of the first struct
            List<T> keys = new List<T>(dict.Keys);

            //Step 3 - Compare the list of references in the second collection with the
            // one saved in the dictionary.
            //If the object is found, decrement its occurrence number. If not, return false
            int tempIndex;
            foreach (T item in bar)
            {
                // Each lookup scans the key list with Equals, so the cost grows with keys times
                // items of bar. Counts may drop below zero here; the final check catches that.
                tempIndex = keys.FindIndex(delegate(T listKey)
                {
                    return listKey.Equals(item);
                });

                //If an item is found in the Dictionary/List structures, decrement its
                //number of occurence
                if (tempIndex >= 0)
                {
                    dict[keys[tempIndex]]--;
                }
                //If an object present in the second collection is not referenced
                //by the dictionary, the collections are not equal
                else
                {
                    return false;
                }
            }

            //Step 4 - Check now that all occurences in the dictionary equals 0, which
            //means that the two collections are equal
            foreach (int nb in dict.Values)
            {
                if (nb != 0)
                {
                    return false;
                }
            }

            return true;
        }

        public static HashSet<AxisPositions> getPositionHashset(TableConfiguration tableAPR)
        {
            // Builds one AxisPositions per table setting that has a value. Linear axes use
            // millimetres and tilting and tube use degrees, and each entry is tagged with its
            // TableAxis id.
            HashSet<AxisPositions> ret = new HashSet<AxisPositions>();

            if (tableAPR.column != null)
            {
                // Settings without a value are left out of the set rather than sent as 0.
                AxisPositions ap = new AxisPositions(Convert.ToDouble(tableAPR.column), Units.Instance.mm, (ushort)TableAxis.column);
                ret.Add(ap);
            }
            if (tableAPR.focal != null)
            {
                AxisPositions ap = new AxisPositions(Convert.ToDouble(tableAPR.focal), Units.Instance.mm, (ushort)TableAxis.focal);
                ret.Add(ap);
            }
            if (tableAPR.lifterValue != null)
            {
                AxisPositions ap = new AxisPositions(Convert.ToDouble(tableAPR.lifterValue), Units.Instance.mm, (ushort)TableAxis.lifter);
                ret.Add(ap);
            }
            if (tableAPR.panelHF != null)
            {
                AxisPositions ap = new AxisPositions(Convert.ToDouble(tableAPR.panelHF), Units.Instance.mm, (ushort)TableAxis.panelHF);
                ret.Add(ap);
            }
            if (tableAPR.panelIO != null)
            {
                AxisPositions ap = new AxisPositions(Convert.ToDouble(tableAPR.panelIO), Units.Instance.mm, (ushort)TableAxis.panelIO);
                ret.Add(ap);
            }
            if (tableAPR.tiltingValue != null)
            {
                AxisPositions ap = new AxisPositions(Convert.ToDouble(tableAPR.tiltingValue), Units.Instance.degrees, (ushort)TableAxis.tilting);
                ret.Add(ap);
            }
            if (tableAPR.tube != null)
            {
                AxisPositions ap = new AxisPositions(Convert.ToDouble(tableAPR.tube), Units.Instance.degrees, (ushort)TableAxis.tube);
                ret.Add(ap);
            }
            // Direct mode is always present and inverted: true is sent as 0 and false as 1.
            if (tableAPR.directMode)
            {
                AxisPositions ap = new AxisPositions(0, Units.Instance.boolean, (ushort)TableAxis.directMode);
                ret.Add(ap);
            }
            else
            {
                AxisPositions ap = new AxisPositions(1, Units.Instance.boolean, (ushort)TableAxis.directMode);
                ret.Add(ap);
            }
            if (tableAPR.longitudinalCollimator != null)
            {
                AxisPositions ap = new AxisPositions(Convert.ToDouble(tableAPR.longitudinalCollimator), Units.Instance.mm, (ushort)TableAxis.longCol);
                ret.Add(ap);
            }
            if (tableAPR.transversalCollimator != null)
            {
                AxisPositions ap = new AxisPositions(Convert.ToDouble(tableAPR.transversalCollimator), Units.Instance.mm, (ushort)TableAxis.transCol);
                ret.Add(ap);
            }
            if (tableAPR.sid != null)
            {
                AxisPositions ap = new AxisPositions(Convert.ToDouble(tableAPR.sid), Units.Instance.mm, (ushort)TableAxis.sid);
                ret.Add(ap);
            }
            return ret;
        }

        #region XML Parsing

        public static TomosSettings getTomosSettings()
        {
            TomosConnexion tomosConfigConnexion = new TomosConnexion();
            return tomosConfigConnexion.getParameters();
        }

        public static VariousSettings getVariousSettings()
        {
            SettingsConnexion stc = new SettingsConnexion();
            return stc.getParameters();
        }

        public static VisualSettings getVisualSettings()
        {
            VisualSettingsConnexion vsc = new VisualSettingsConnexion();
            return vsc.getParameters();
        }

        public static VariousSettings getVariousSettings(string path)
        {
            return SettingsConnexion.getParameters(path);
        }

        public static Color getColorFromHexa(String hex)
        {
            ColorConverter cc = new ColorConverter();
            // ColorConverter accepts forms such as #RRGGBB, #AARRGGBB and named colors; unparsable
            // text throws.
            Color myColor = (Color)cc.ConvertFrom(hex);
            return myColor;
        }

        public static SolidColorBrush getBrushFromHexa(String hex)
        {
            BrushConverter cc = new BrushConverter();
            // The cast holds because BrushConverter returns a SolidColorBrush for color text.
            SolidColorBrush myBrush = (SolidColorBrush)cc.ConvertFrom(hex);
            return myBrush;
        }

        /// <summary>
        /// Returns a flip value depending on the horizontal and vertical flip values
        /// </summary>
        /// <param name="horizontalInversion"></param>
        /// <param name="verticalInversion"></param>
        /// <returns></returns>
        public static int getImageFlips(bool horizontalInversion, bool verticalInversion)
        {
            // Flags combine as horizontal = 1 and vertical = 2, so no flip gives 0 and both give
            // 3.
            int ret = 0;

            if(horizontalInversion && !verticalInversion)
            {
                ret = 1;
            }
            else if (!horizontalInversion && verticalInversion)
            {
                ret = 2;
            }
            else if (horizontalInversion && verticalInversion)
            {
                ret = 3;
            }
            return ret;
        }

        public static void writeParameter<T>(string balise, T parameter, XmlDocument xmlDoc, bool erase)
        {
            if (parameter != null)
            {
                try
                {
                    XmlNodeList xmlNodeList = xmlDoc.GetElementsByTagName(balise);
                    // A missing tag makes the node null, so reading InnerText throws, and the
                    // catch then appends a new element at the end of the root. An existing tag is
                    // overwritten only when erase is true; otherwise the document is left as it
                    // is. Values are written with Convert.ToString in the current culture, so
                    // decimals may use a comma. A null parameter writes nothing.
                    XmlNode tempNode = xmlNodeList[0];
                    string text = tempNode.InnerText;
                    if (erase)
                    {
                        tempNode.InnerText = Convert.ToString(parameter);
                    }
                }
                catch (Exception)
                {
                    XmlElement newElement = xmlDoc.CreateElement(balise);
                    newElement.InnerText = Convert.ToString(parameter);
                    XmlElement myNewXmlElementLast = xmlDoc.DocumentElement;
                    myNewXmlElementLast.AppendChild(newElement);
                }
            }
        }

        public static ushort? getXMLUShortParameter(string balise, XmlDocument xmlDoc)
        {
            XmlNodeList xmlNodeList = xmlDoc.GetElementsByTagName(balise);
            // Only the first element with this tag is read. A missing tag throws
            // NullReferenceException and text outside the ushort range throws, so the nullable
            // result is never null.
            string myNode = xmlNodeList[0].InnerXml;

            return Convert.ToUInt16(myNode);
        }

        public static double? getXMLDoubleParameter(string balise, XmlDocument xmlDoc)
        {
            // Parses with the machine's current culture; callers that need dots pass
            // InvariantCulture to the other overload.
            return getXMLDoubleParameter(balise, xmlDoc, CultureInfo.CurrentCulture);
        }

        public static double? getXMLDoubleParameter(string balise, XmlDocument xmlDoc, CultureInfo culture)
        {
            XmlNodeList xmlNodeList = xmlDoc.GetElementsByTagName(balise);
            string myNode = xmlNodeList[0].InnerXml;

            // The invariant culture treats a comma as a group separator, so 1,5 would parse
            // quietly as 15. This check turns that case into an error that names the tag.
            if (culture == CultureInfo.InvariantCulture && myNode.Contains(','))
            {
                throw new Exception("Wrong double separator format - A comma was found instead of a Dot - tag name = " + balise);
            }

            return Convert.ToDouble(myNode, culture);
        }

        public static uint? getXMLUIntParameter(string balise, XmlDocument xmlDoc)
        {
            return getXMLUIntParameter(balise, xmlDoc, CultureInfo.CurrentCulture);
        }

        public static uint? getXMLUIntParameter(string balise, XmlDocument xmlDoc, CultureInfo culture)
        {
            XmlNodeList xmlNodeList = xmlDoc.GetElementsByTagName(balise);
            string myNode = xmlNodeList[0].InnerXml;

            // Uses the same first-element lookup as the other readers; negative or too-large
            // values throw.
            return Convert.ToUInt32(myNode, culture);
        }

        public static double radiansToDegrees(double angle)
        {
            // Example: π radians gives 180 degrees, and 90 degrees gives π / 2 radians.
            return (angle * (180.0d / Math.PI));
        }

        public static double degreesToRadians(double angle)
        {
            return (Math.PI * angle) / 180.0d;
        }

        public static string getXMLStringParameter(string balise, XmlDocument xmlDoc)
        {
            XmlNodeList xmlNodeList = xmlDoc.GetElementsByTagName(balise);
            // InnerText decodes entities, so &amp; comes back as &, while the number readers above
            // use InnerXml.
            string myNode = xmlNodeList[0].InnerText;

            return myNode;
        }

        /// <summary>
        /// Append a tag to the file (used for tag lists sorted by node)
        /// </summary>
        private static void appendTag(string elementName, XmlDocument xmlDoc, ObservableCollection<string> idsContents)
        {
            // Builds one element with the given name holding one id child per string, in
            // collection order, and appends it to the root; an empty collection gives an empty
            // element.
            XmlElement myNewDose = xmlDoc.CreateElement(elementName);
            foreach (string str in idsContents)
            {
                XmlElement myNewDoseLevel = xmlDoc.CreateElement("id");
                myNewDoseLevel.InnerText = str;
                myNewDose.AppendChild(myNewDoseLevel);
            }
            xmlDoc.DocumentElement.AppendChild(myNewDose);
        }

        /// <summary>
        /// Overwrite the xml emergency configuration file with new settings
        /// </summary>
        public static void setEmergencyWorkstations(XmlDocument xmlDoc, HashSet<WorkstationsImagerPair> works,
            ObservableCollection<string> focalSpots,
            ObservableCollection<string> mags,
            ObservableCollection<string> doseLevels,
            ObservableCollection<string> patients,
            ObservableCollection<string> bodyParts,
            ObservableCollection<string> collimatorFilters,
            ObservableCollection<string> abs,
            ObservableCollection<string> scopyModes,
            ObservableCollection<string> filmScreens,
            ObservableCollection<string> patientPositions,
            ObservableCollection<string> viewPositions,
            ObservableCollection<string> lateralities,
            ObservableCollection<string> curves,
            ObservableCollection<string> exposureTechniques,
            ObservableCollection<string> detectors)
        {
            // Setting the root's InnerText to empty removes every child, so the file is rebuilt
            // from scratch rather than merged.
            xmlDoc.DocumentElement.InnerText = "";
            foreach (WorkstationsImagerPair pair in works)
            {
                // Each workstation gets gene, status, imagers and icon children, the names
                // getEmergencyWorkstations reads back.
                XmlElement myNewWorkStation = xmlDoc.CreateElement("workstation");
                XmlElement myNewGene = xmlDoc.CreateElement("gene");
                myNewGene.InnerText = pair.workstation.myID.geneID.ToString();
                myNewWorkStation.AppendChild(myNewGene);
                XmlElement myNewStatus = xmlDoc.CreateElement("status");
                myNewStatus.InnerText = pair.workstation.myID.tableMode.ToString();
                myNewWorkStation.AppendChild(myNewStatus);

                XmlElement myNewImagers = xmlDoc.CreateElement("imagers");
                // Each available imager number becomes its own imager child.
                foreach (int i in pair.availableImagers)
                {
                    XmlElement myNewImager = xmlDoc.CreateElement("imager");
                    myNewImager.InnerText = i.ToString();
                    myNewImagers.AppendChild(myNewImager);
                }
                myNewWorkStation.AppendChild(myNewImagers);

                XmlElement myNewIcon = xmlDoc.CreateElement("icon");
                // A null resource id is stored as empty, which getEmergencyWorkstations later
                // rejects as a corrupted file.
                myNewIcon.InnerText = pair.workstation.myResourceId ?? "";
                myNewWorkStation.AppendChild(myNewIcon);
                xmlDoc.DocumentElement.AppendChild(myNewWorkStation);
            }

            // Add the dose levels
            appendTag("DOSE", xmlDoc, doseLevels);
            // Add the patient types
            appendTag("PATIENT_TYPE", xmlDoc, patients);
            // Add the focal spots
            appendTag("FOCAL_SPOT", xmlDoc, focalSpots);
            // Add the magnifications
            appendTag("MAGNIFICATION", xmlDoc, mags);
            // Add collimator filters
            appendTag("col_filter", xmlDoc, collimatorFilters);
            // Add scopy abs
            appendTag("SCOPY_ABS", xmlDoc, abs);
            // Add scopy mode
            appendTag("SCOPY_MODE", xmlDoc, scopyModes);
            // Add Film screens
            appendTag("FILM_SCREEN", xmlDoc, filmScreens);
            // Add Patient positions
            appendTag("PATIENT_POSITION", xmlDoc, patientPositions);
            // Add View positions
            appendTag("VIEW_POSITION", xmlDoc, viewPositions);
            // Add body parts
            appendTag("BODY_PART", xmlDoc, bodyParts);
            // Add Laterality
            appendTag("LATERALITY", xmlDoc, lateralities);
            // Add Curves
            appendTag("CURVE", xmlDoc, curves);
            // Add Exposition techniques
            appendTag("EXPOSURE_TECHNIQUE", xmlDoc, exposureTechniques);
            // Add detectors
            appendTag("IMAGER", xmlDoc, detectors);
        }

        public static WorkstationsImagerPairs getEmergencyWorkstations(XmlDocument xmlDoc)
        {
            WorkstationsImagerPairs ret = new WorkstationsImagerPairs();
            // GetElementsByTagName searches the whole document, so workstation elements are found
            // at any depth.
            XmlNodeList xmlNodeList = xmlDoc.GetElementsByTagName("workstation");
            foreach (XmlNode node in xmlNodeList)
            {
                string icon = "";
                int? tablemode = null;
                string gene = "";
                HashSet<int> imagers = new HashSet<int>();
                foreach (XmlNode node2 in node.ChildNodes)
                {
                    if (node2.Name.Equals("gene"))
                    {
                        gene = node2.InnerXml;
                    }
                    else if (node2.Name.Equals("status"))
                    {
                        tablemode = Convert.ToInt32(node2.InnerXml);
                    }
                    else if (node2.Name.Equals("icon"))
                    {
                        icon = node2.InnerXml;
                    }
                    else if (node2.Name.Equals("imagers"))
                    {
                        foreach (XmlNode imager in node2.ChildNodes)
                        {
                            if (imager.Name.Equals("imager"))
                            {
                                imagers.Add(Convert.ToInt32(imager.InnerXml));
                            }
                        }
                    }
                }

                // gene, status and icon are required, and an empty icon counts as missing. Imagers
                // are optional and may be empty. Non-numeric gene or status text throws
                // FormatException rather than DBException.
                if (String.IsNullOrEmpty(icon) ||
                    tablemode == null ||
                    String.IsNullOrEmpty(gene))
                {
                    throw new DBException("emergencyWorkstations file is corrupted!");
                }

                // The table mode is used twice: inside the workstation id and to look up the
                // workstation's resource through PlatinumModes.
                WorkstationsImagerPair wip = new WorkstationsImagerPair(
                    new Workstation(icon,
                        new WorkstationID(Convert.ToInt32(gene), Convert.ToInt32(tablemode)),
                        PlatinumIDs.PlatinumModes.getResource(Convert.ToInt32(tablemode))), imagers);
                
                ret.Add(wip);
            }
            return ret;
        }

        public static ObservableCollection<string> getEmergencyIDs(XmlDocument xmlDoc, string tagName)
        {
            ObservableCollection<string> ret = new ObservableCollection<string>();
            XmlNodeList xmlNodeList = xmlDoc.GetElementsByTagName(tagName);
            foreach (XmlNode node in xmlNodeList)
            {
                foreach (XmlNode node2 in node.ChildNodes)
                {
                    // Every child of every element with the tag becomes one entry, in document
                    // order, which reverses appendTag; the children's own names are not checked.
                    string id = node2.InnerXml;
                    ret.Add(id);
                }
            }
            return ret;
        }

        public static bool? getXMLBoolParameter(string balise, XmlDocument xmlDoc)
        {
            XmlNodeList xmlNodeList = xmlDoc.GetElementsByTagName(balise);
            string myNode = xmlNodeList[0].InnerXml;

            // Convert.ToBoolean accepts True or False in any letter case; other text throws
            // FormatException.
            return Convert.ToBoolean(myNode);
        }

        public static Visibility getVisibilityFromBoolean(bool? param)
        {
            return getVisibilityFromBoolean(param, true);
        }

        public static Visibility getVisibilityFromBoolean(bool? param, bool collapse)
        {
            // Null always collapses whatever the collapse flag says; false collapses or hides
            // according to it, and true shows.
            if (param != null)
            {
                if (!Convert.ToBoolean(param))
                {
                    return collapse ? Visibility.Collapsed : Visibility.Hidden;
                }
                return Visibility.Visible;
            }
            else
            {
                return Visibility.Collapsed;
            }
        }

        public static string getEntireExceptionMessage(Exception e)
        {
            string ret = "";
            // Each level of the inner-exception chain is appended in turn, outermost first. A
            // level with no stack trace, such as an exception created but never thrown, adds
            // nothing, and a null exception gives an empty string.
            ret = getExceptionOutputFormat(ret, e);
            if(e != null)
            {
                while(e.InnerException != null)
                {
                    e = e.InnerException;
                    ret = getExceptionOutputFormat(ret, e);
                }
            }
            return ret;
        }

        private static string getExceptionOutputFormat(string ret, System.Exception e)
        {
            if (e != null && e.Message != null && e.StackTrace != null)
            {
                // Each frame adds its source line number followed by a comma; without debug
                // symbols the number is 0.
                System.Diagnostics.StackTrace stackTrace = new System.Diagnostics.StackTrace(e, true);
                ret += e.Message;
                ret += " --- " + e.StackTrace;
                ret += " --- Lines : ";
                System.Diagnostics.StackFrame[] frames = stackTrace.GetFrames();
                if (frames != null)
                {
                    foreach (System.Diagnostics.StackFrame frame in frames)
                    {
                        int lineNumber = frame.GetFileLineNumber();
                        ret += lineNumber + ", ";
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Returns an ObservableCollection(bool) containing false, true
        /// </summary>
        public static ObservableCollection<bool> getBoolCollection()
        {
            ObservableCollection<bool> ret = new ObservableCollection<bool>();
            // The order is fixed: index 0 is false and index 1 is true.
            ret.Add(false);
            ret.Add(true);
            return ret;
        }

        /// <summary>
        /// checks if the adc point is between 0 and 1023
        /// </summary>
        public static int isAdcPoint(String toTest)
        {
            int ret = -1;
            try
            {
                if (String.IsNullOrEmpty(toTest))
                {
                    throw new System.Exception("all fields must be filled");
                }
                // Empty input, values outside 0 to 1023, and text that is not a number all throw
                // an Exception with a short message. A number too large for int escapes as
                // OverflowException, which is not caught.
                ret = Int32.Parse(toTest);
                if (ret < 0 || ret > 1023)
                {
                    throw new System.Exception("is not an adc point");
                }
            }
            catch (FormatException)
            {
                // The FormatException is replaced by a plain Exception, so callers only see the
                // message text.
                throw new System.Exception("is not an adc point");
            }
            return ret;
        }

        /// <summary>
        /// checks if the percentage is between 0 and 100
        /// </summary>
        public static float isPercentageValue(String toTest)
        {
            float ret = -1;
            try
            {
                if (String.IsNullOrEmpty(toTest))
                {
                    throw new System.Exception("all fields must be filled");
                }
                // Parsing uses the current culture, so the decimal separator follows the console's
                // regional settings; both bounds, 0 and 100, are accepted.
                ret = float.Parse(toTest);
                if (ret < 0 || ret > 100)
                {
                    throw new System.Exception("is not a percentage value");
                }
            }
            catch (FormatException)
            {
                throw new System.Exception("is not a percentage value");
            }
            return ret;
        }

        /// <summary>
        /// Green if pressed, white if not
        /// </summary>
        public static Brush pressedButtonsTest(bool pressed)
        {
            Brush temp;

            if (pressed)
            {
                // The pressed brush comes from the application resource greenColorDynamic, and
                // FindResource throws if it is absent; the released brush is a new white brush on
                // each call.
                temp = (SolidColorBrush)System.Windows.Application.Current.FindResource("greenColorDynamic");
            }
            else
            {
                temp = new SolidColorBrush(Colors.White);
            }

            return temp;
        }

        /// <summary>
        /// Returns an instance of focal spots
        /// </summary>
        public static FocalSpots getFocalSpotsInstance()
        {
            // Each slot gets its own new Item, so instances returned by separate calls share
            // nothing.
            FocalSpots ret = new FocalSpots();
            ret.large = new Item();
            ret.small = new Item();
            ret.micro = new Item();
            return ret;
        }

        /// <summary>
        /// Returns an instance of new exposure techniques
        /// </summary>
        public static ExposureTechniques getExposureTechniquesInstance()
        {
            ExposureTechniques ret = new ExposureTechniques();
            ret.AECmA = new Item();
            ret.mAmS = new Item();
            ret.mAs = new Item();
            ret.AECAuto = new Item();
            return ret;
        }

        /// <summary>
        /// Returns an instance of new ABSs
        /// </summary>
        public static FluoroABS getFluoroABSInstance()
        {
            FluoroABS ret = new FluoroABS();
            ret.inactive = new Item();
            ret.kv = new Item();
            ret.kvMa = new Item();
            return ret;
        }

        /// <summary>
        /// Returns an instance of new fluoro modes
        /// </summary>
        public static FluoroModes getFluoroModesInstance()
        {
            FluoroModes ret = new FluoroModes();
            ret.continuous = new Item();
            ret.HLContinuous = new Item();
            ret.disabled = new Item();
            ret.pulsed = new Item();
            ret.HLPulsed = new Item();
            return ret;
        }

        /// <summary>
        /// Returns an instance of new magnifications
        /// </summary>
        public static Magnifications getMagnificationsInstance()
        {
            Magnifications ret = new Magnifications();
            ret.bigSize = new Item();
            ret.entireSize = new Item();
            ret.mediumSize = new Item();
            ret.smallSize = new Item();
            return ret;
        }

        /// <summary>
        /// Returns an instance of new filmScreens
        /// </summary>
        public static FilmScreens getFilmScreensInstance()
        {
            FilmScreens ret = new FilmScreens();
            ret.FS1 = new Item();
            ret.FS2 = new Item();
            ret.FS3 = new Item();
            return ret;
        }

        /// <summary>
        /// Returns an instance of new workstations
        /// </summary>
        public static GeneWorkstations getWorkstationsInstance()
        {
            // Six workstation slots, each a fresh Item.
            GeneWorkstations ret = new GeneWorkstations();
            ret.WS1 = new Item();
            ret.WS2 = new Item();
            ret.WS3 = new Item();
            ret.WS4 = new Item();
            ret.WS5 = new Item();
            ret.WS6 = new Item();
            return ret;
        }

        #endregion
    }
}
