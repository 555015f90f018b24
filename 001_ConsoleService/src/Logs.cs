/*
 * Buffers log messages from any thread in a queue and, on a background worker, flushes them about
 * once a second into a daily XML file under PlatinumLogs in the install directory. Callers go
 * through the lazily built singleton's addLogEntry. The worker loop creates the file or folder
 * when missing, and rolls over to a numbered file when the current one exceeds 1 MB or fails to
 * load. It exits once stopLogThread raises the stop flag; after the worker finishes, new entries
 * are dropped.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Threading;
using System.ComponentModel;
using System.IO;


namespace ConsoleService
{
    public class Logs
    {
        /// <summary>
        /// Target length of one worker cycle in milliseconds; Program and stopLogThread also sleep
        /// multiples of it to let the queue drain.
        /// </summary>
        public const uint cycleLength = 1000;

        private String rootPath;
        private string logDirectory = @"C:\Platinum\PlatinumLogs";
        private string todayLogPath;

        /// <summary>
        /// Shared between callers and the worker; every access locks on it.
        /// </summary>
        private Queue<LogsPack> myLogsQueue = new Queue<LogsPack>();
        private XmlDocument xmlDoc = new XmlDocument();
        private bool logsAreStopped;

        /// <summary>
        /// Last message appended, so an identical message arriving next is skipped, even across
        /// cycles.
        /// </summary>
        private string lastWritten = "";

        private uint maxFileSize = 1024 * 1024; // 1 Mb
        private bool stopLogPlease;
        /// <summary>
        /// Suffix counter for today's file name; each oversized or unloadable file bumps it so
        /// writing moves to a fresh file.
        /// </summary>
        private int numberOfCorruptedFiles;

        public string Version = "1.0.0.4";
        /// <summary>
        /// Set by a remote shutdown request so the Windows shutdown handler does not notify the
        /// peer console back.
        /// </summary>
        public static bool ignoreShutdown = false;

        private Logs()
        {
            rootPath = Tools.getCurrentDirectory();
            // Replaces the field's default so logs follow the install directory chosen by Tools.
            logDirectory = rootPath + @"\PlatinumLogs";

            using (BackgroundWorker wLog = new BackgroundWorker())
            {
                wLog.DoWork += new DoWorkEventHandler(checkWrites);
                wLog.RunWorkerCompleted += new RunWorkerCompletedEventHandler(logsEnded);
                wLog.RunWorkerAsync();
            }
        }

        private static object locker = new object();

        private static Logs instance;
        /// <summary>
        /// Double-checked locking: the first access builds the logger and starts its worker; later
        /// accesses only read the field.
        /// </summary>
        public static Logs Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (locker)
                    {
                        if (instance == null)
                            instance = new Logs();
                    }
                }
                return instance;
            }
        }


        /// <summary>
        /// Worker loop: each cycle picks today's file, drains the whole queue into it under the
        /// lock, saves, then sleeps for the rest of the cycle.
        /// </summary>
        private void checkWrites(object sender, DoWorkEventArgs e)
        {
            while (!stopLogPlease)
            {
                DateTime before = DateTime.Now;

                todayLogPath = Path.Combine(logDirectory, getTodayFileName());
                FileInfo todayFileInfo = new FileInfo(todayLogPath);
                // A file above 1 MB bumps the suffix, for example from none to _1, so this cycle
                // writes to a new file.
                if (todayFileInfo.Exists && todayFileInfo.Length > maxFileSize)
                {
                    numberOfCorruptedFiles++;
                    todayLogPath = Path.Combine(logDirectory, getTodayFileName());
                }

                bool writeFile = false;
                lock (myLogsQueue)
                {
                    if (myLogsQueue.Count > 0)
                    {
                        try
                        {
                            // Loads the existing file so new messages append under its root; if
                            // the load fails, queued entries stay queued.
                            xmlDoc.Load(todayLogPath);
                            while (myLogsQueue.Count > 0)
                            {
                                LogsPack logsPack = myLogsQueue.Dequeue();
                                addLog(logsPack.myMessage, logsPack.myEventType, logsPack.myTime);
                            }
                            writeFile = true;
                            myLogsQueue.Clear();
                        }
                        catch (FileNotFoundException)
                        {
                            // The missing file is created now, and the still-queued messages are
                            // written on the next cycle.
                            createTodayLogFile(todayLogPath);
                        }
                        catch (DirectoryNotFoundException)
                        {
                            Tools.createDirectory(logDirectory);
                            createTodayLogFile(todayLogPath);
                        }
                        catch (Exception)
                        {
                            // Any other load failure, such as unreadable XML, moves writing to the
                            // next numbered file on the next cycle.
                            numberOfCorruptedFiles++;
                            todayLogPath = Path.Combine(logDirectory, getTodayFileName());
                        }
                    }
                }
                if (writeFile)
                {
                    // Saved outside the lock so callers adding entries are not held up by the disk
                    // write.
                    xmlDoc.Save(todayLogPath);
                }
                DateTime now = DateTime.Now;
                // Example: work taking 300 ms leaves a 700 ms sleep, while a cycle over 1000 ms
                // skips sleeping.
                int milliSeconds = Convert.ToInt32(now.Subtract(before).TotalMilliseconds);
                if (milliSeconds < cycleLength)
                {
                    Thread.Sleep(Convert.ToInt32(cycleLength) - milliSeconds);
                }
            }
        }

        /// <summary>
        /// Blocks about three cycles. The first two let pending entries be flushed; then the flag
        /// is raised, and one more cycle lets the loop notice it and exit.
        /// </summary>
        public void stopLogThread()
        {
            Thread.Sleep(Convert.ToInt32(cycleLength) * 2);

            stopLogPlease = true;

            Thread.Sleep(Convert.ToInt32(cycleLength));
        }

        /// <summary>
        /// Runs when the worker returns; from then on addLogEntry ignores new messages.
        /// </summary>
        private void logsEnded(object sender, RunWorkerCompletedEventArgs e)
        {
            logsAreStopped = true;
        }

        /// <summary>
        /// Builds year_month_day without zero padding, so single-digit months and days stay one
        /// digit.
        /// </summary>
        public static string getDay()
        {
            return Convert.ToString(DateTime.Now.Year) +
                "_" +
                Convert.ToString(DateTime.Now.Month) +
                "_" +
                Convert.ToString(DateTime.Now.Day);
        }

        /// <summary>
        /// Writes a new file holding only an empty date root element with today's day, month, year
        /// and the logger version; addLog later appends message elements under it.
        /// </summary>
        private void createTodayLogFile(string todayLog)
        {
            using (XmlTextWriter writer = new XmlTextWriter(todayLog, Encoding.UTF8))
            {
                DateTime now = DateTime.Now;

                writer.WriteStartDocument();
                writer.WriteStartElement("date"); //<date>
                writer.WriteAttributeString("day", Convert.ToString(now.Day));
                writer.WriteAttributeString("month", Convert.ToString(now.Month));
                writer.WriteAttributeString("year", Convert.ToString(now.Year));
                writer.WriteAttributeString("logSoftwareVersion", Version);
                writer.WriteEndElement();
                writer.WriteEndDocument(); // ---------- XML FILE CREATED !
            }
        }

        /// <summary>
        /// The name is log_ConsoleService_day_month_year, plus _N when the suffix counter N is
        /// non-zero; for example, counter 2 gives a name ending in _2.xml.
        /// </summary>
        private String getTodayFileName()
        {
            DateTime now = DateTime.Now;

            String todayFileName = "log_ConsoleService_" + now.Day + "_" + now.Month + "_" + now.Year;//log_ConsoleService_9_7_2010
            if (numberOfCorruptedFiles != 0)
            {
                todayFileName += "_" + numberOfCorruptedFiles;
            }
            todayFileName += ".xml";

            return todayFileName;
        }

        /// <summary>
        /// Only enqueues the message with the current time; the worker writes it within about one
        /// cycle.
        /// </summary>
        public void addLogEntry(string message, int eventType)
        {
            if (!logsAreStopped)
            {
                lock (myLogsQueue)
                {
                    myLogsQueue.Enqueue(new LogsPack(message, eventType, DateTime.Now));
                }
            }
        }

        /// <summary>
        /// Maps an EventTypes constant to the type attribute text; unmatched values yield unknown.
        /// </summary>
        private static string getEventTypeName(int eventType)
        {
            string eventTypeName = "";

            if (eventType == EventTypes.error)
                eventTypeName = "error";
            else if (eventType == EventTypes.rad)
                eventTypeName = "rad";
            else if (eventType == EventTypes.scopy)
                eventTypeName = "scopy";
            else if (eventType == EventTypes.angiography)
                eventTypeName = "angiography";
            else if (eventType == EventTypes.information)
                eventTypeName = "Information";
            else if (eventType == EventTypes.tomography)
                eventTypeName = "tomography";
            else
                eventTypeName = "unknown";
            return eventTypeName;
        }

        /// <summary>
        /// Appends one message element under the loaded document's root. It holds a time element
        /// (hour, minute, second, millisecond), a config element (logger version) and an event
        /// element (type attribute and text). It must run only after xmlDoc.Load has succeeded.
        /// </summary>
        private void addLog(string message, int eventType, DateTime now)
        {
            if (!message.Equals(lastWritten))
            {
                XmlNode root = xmlDoc.DocumentElement;
                XmlElement xmlMessage = xmlDoc.CreateElement("message");
                XmlElement xmlTime = xmlDoc.CreateElement("time");
                xmlTime.SetAttribute("hour", Convert.ToString(now.Hour));
                xmlTime.SetAttribute("minute", Convert.ToString(now.Minute));
                xmlTime.SetAttribute("second", Convert.ToString(now.Second));
                xmlTime.SetAttribute("milliSecond", Convert.ToString(now.Millisecond));

                XmlElement xmlConfig = xmlDoc.CreateElement("config");
                xmlConfig.SetAttribute("ConsoleService", Version);

                XmlElement xmlEvent = xmlDoc.CreateElement("event");
                String eventTypeName = getEventTypeName(eventType);
                xmlEvent.SetAttribute("type", eventTypeName);
                // The node is created with placeholder text that the next line replaces with the
                // message.
                XmlText eventMessage = xmlDoc.CreateTextNode("event");
                eventMessage.Value = message;


                root.AppendChild(xmlMessage);
                xmlMessage.AppendChild(xmlTime);
                xmlMessage.AppendChild(xmlConfig);
                xmlMessage.AppendChild(xmlEvent);
                xmlEvent.AppendChild(eventMessage);

                lastWritten = message;
            }
        }
    }

    /// <summary>
    /// Event category codes passed to addLogEntry and turned into names by getEventTypeName.
    /// </summary>
    public class EventTypes
    {
        public const int error = 1;
        public const int rad = 2;
        public const int scopy = 3;
        public const int tomography = 4;
        public const int angiography = 5;
        public const int information = 6;
    }

    /// <summary>
    /// One queued entry; its time is captured when queued, so written times reflect the addLogEntry
    /// call rather than the file write.
    /// </summary>
    public class LogsPack
    {
        public string myMessage;
        public int myEventType;
        public DateTime myTime;
        public LogsPack(string message, int eventType, DateTime now)
        {
            this.myMessage = message;
            this.myEventType = eventType;
            this.myTime = now;
        }
    }
}
