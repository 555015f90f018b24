using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.IO;
using System.Windows;

using System.Runtime.InteropServices;
using System.ComponentModel;

namespace PlatinumView
{
    /// <summary>
    /// This class is used to write logs that occur inside Platinum View.
    /// The individual log files are xml ones and the names are generated as follows :
    /// (platinumViewInstallPath)\PlatinumLogs\(day)_(month)_(year)\log_(number).xml
    /// Exsample : (platinumViewInstallPath)\PlatinumLogs\30_5_2010\log_1.xml
    /// </summary>
    public class Logs
    {
        #region logs writer attributs
        /// <summary>
        /// Log cycle = at each seconds
        /// </summary>
        public const uint cycleLength = 1000;

        /// <summary>
        /// Tells if tracing was on when the HDD got full
        /// </summary>
        private bool overloadedTrace = false;

        /// <summary>
        /// Tells if generator tracing was on when the HDD got full
        /// </summary>
        private bool overloadedGeneratorTrace = false;

        /// <summary>
        /// Tells if joysticks tracing was on when the HDD got full
        /// </summary>
        private bool overloadedJoysticksTrace = false;

        /// <summary>
        /// Tells if multiconsole tracing was on when the HDD got full
        /// </summary>
        private bool overloadedMulticonsoleTrace = false;

        /// <summary>
        /// Tells if workstation tracing was on when the HDD got full
        /// </summary>
        private bool overloadedWorkstationTrace = false;

        /// <summary>
        /// Tells if UI tracing was on when the HDD got full
        /// </summary>
        private bool overloadedUITrace = false;

        /// <summary>
        /// Logs' application.
        /// </summary>
        private App myApp = (App)Application.Current;

        /// <summary>
        /// Thread ID. used to track locked methods.
        /// </summary>
        private string myThreadID = "";

        /// <summary>
        /// This string is used to build the list of locked objects.
        /// </summary>
        private Queue<string> myLockedObjects = new Queue<string>();

        /// <summary>
        /// Contains the path of today logs.
        /// </summary>
        private string todayLogPath = "";

        /// <summary>
        /// Contains the path of the logs folder.
        /// </summary>
        private string logDirectory = "C:\\Platinum\\PlatinumLogs";

        /// <summary>
        /// Contains the path of the APR script xml file.
        /// </summary>
        private string myAPRScriptPath = "";

        /// <summary>
        /// Contains the path of the Tomos tests file.
        /// </summary>
        private string myTomosTestPath = "";

        /// <summary>
        /// Contains the xml file being written.
        /// </summary>
        private XmlDocument xmlDoc = new XmlDocument();

        /// <summary>
        /// Avoid writing an log file if identical to last one.
        /// </summary>
        private string lastWritten = "";

        /// <summary>
        /// This flag is set to true when logs are stopped (when HDD is full f.e)
        /// </summary>
        private bool logsAreStopped = false; //by default logs are written

        /// <summary>
        /// This flag is set to true when the thread must stop.
        /// </summary>
        private bool stopLogPlease = false;//by default logs are written

        /// <summary>
        /// Version of the database script the queued queries belong to.
        /// </summary>
        private string myDatabaseVersion = "";

        /// <summary>
        /// MultiThreading issue : unable to access some xml files
        /// So logs are filed with numbers.
        /// </summary>
        private int numberOfCorruptedFiles = 1;

        /// <summary>
        /// Same for table trace logs.
        /// </summary>
        private int numberOfCorruptedTableFiles = 1;

        /// <summary>
        /// Same for generator trace logs.
        /// </summary>
        private int numberOfCorruptedGeneratorFiles = 1;

        /// <summary>
        /// Same for joysticks trace logs.
        /// </summary>
        private int numberOfCorruptedJoysticksFiles = 1;

        /// <summary>
        /// Same for UI calls trace logs.
        /// </summary>
        private int numberOfCorruptedUIFiles = 1;

        /// <summary>
        /// Same for multiconsole trace logs.
        /// </summary>
        private int numberOfCorruptedMulticonsoleFiles = 1;

        /// <summary>
        /// Same for workstation Logs.
        /// </summary>
        private int numberOfCorruptedWorkstationFiles = 1;

        /// <summary>
        /// Max file size for log files
        /// </summary>
        private uint maxFileSize = 1048576;//1Mo

        /// <summary>
        /// Max file size for trace files
        /// </summary>
        private uint maxTraceSize = 20971520;//20Mo

        /// <summary>
        /// Queue containing individual logs that need be written.
        /// Is populated on game loop, emptied on another thread.
        /// </summary>
        private Queue<LogsPack> myLogsQueue = new Queue<LogsPack>();

        /// <summary>
        /// A queue filles with the generator trace so that it can be written on the hd
        /// with the basic method (not xml)
        /// </summary>
        private Queue<string> myGeneratorQueue = new Queue<string>();

        /// <summary>
        /// A queue filles with the UI calls trace so that it can be written on the hd
        /// with the basic method (not xml)
        /// </summary>
        private Queue<string> myUIQueue = new Queue<string>();

        /// <summary>
        /// A queue filles with the multiconsole trace so that it can be written on the hd
        /// with the basic method (not xml)
        /// </summary>
        private Queue<string> myMulticonsoleQueue = new Queue<string>();

        /// <summary>
        /// A queue filles with the joysticks trace so that it can be written on the hd
        /// with the basic method (not xml)
        /// </summary>
        private Queue<string> myJoysticksQueue = new Queue<string>();

        /// <summary>
        /// A queue filles with the socket trace so that it can be written on the hd
        /// with the basic method (not xml)
        /// </summary>
        private Queue<string> mySocketQueue = new Queue<string>();//for socket trace

        /// <summary>
        /// A queue filles with the protocol test trace so that it can be written on the hd
        /// with the basic method (not xml)
        /// </summary>
        private Queue<string> myProtocolsTesterQueue = new Queue<string>();

        /// <summary>
        /// A queue filles with the Tomos test trace so that it can be written on the hd
        /// with the basic method (not xml)
        /// </summary>
        private Queue<string> myTomosQueue = new Queue<string>();

        /// <summary>
        /// A queue filles with the APR test trace so that it can be written on the hd
        /// with the basic method (not xml)
        /// </summary>
        private Queue<string> myAPRTesterQueue = new Queue<string>();

        /// <summary>
        /// A queue filles with the DB requests so that it can be written on the hd
        /// with the basic method (not xml)
        /// </summary>
        private Queue<string> myDatabaseQueue = new Queue<string>();

        /// <summary>
        /// A queue filles with the workstation requests so that it can be written on the hd
        /// with the basic method (not xml)
        /// </summary>
        private Queue<string> myWorkstationQueue = new Queue<string>();

        /// <summary>
        /// Writer used for the table trace file.
        /// </summary>
        private StreamWriter myTraceWriter;

        /// <summary>
        /// Writer used for the protocols test result file.
        /// </summary>
        private StreamWriter myProtocolsTester;

        /// <summary>
        /// Writer used for the Tomos test file.
        /// </summary>
        private StreamWriter myTomosTester;

        /// <summary>
        /// Writer used for the APR test result file.
        /// </summary>
        private StreamWriter myAPRTester;

        /// <summary>
        /// Writer used for the generator trace file.
        /// </summary>
        private StreamWriter myGeneratorWriter;

        /// <summary>
        /// Writer used for the joysticks trace file.
        /// </summary>
        private StreamWriter myJoysticksWriter;

        /// <summary>
        /// Writer used for the UI calls trace file.
        /// </summary>
        private StreamWriter myUITraceWriter;

        /// <summary>
        /// Writer used for the multiconsole trace file.
        /// </summary>
        private StreamWriter myMulticonsoleTraceWriter;

        /// <summary>
        /// Writer used for the workstation trace file.
        /// </summary>
        private StreamWriter myWorkstationTraceWriter;


        #endregion

        #region performance tests attributes

        /// <summary>
        /// Lock protecting the performance data.
        /// </summary>
        private static object myPerfsLock = new object();

        /// <summary>
        /// If this flag is set to true, then the logs will write the performance data at the end of the day.
        /// </summary>
        private bool mustWritePerformanceData = false;

        /// <summary>
        /// Contains the number of loops of the joystick's service.
        /// </summary>
        private uint nbJoysticksLoops = 0;

        /// <summary>
        /// Contains the maximum polling time exceed value.
        /// </summary>
        private uint maxExceedTime = 0;

        /// <summary>
        /// List of the exceed values.
        /// </summary>
        private LinkedList<uint> exceedValues = new LinkedList<uint>();

        /// <summary>
        /// Contains the number of RS232 errors on the joystick's service.
        /// </summary>
        private uint nbJoysticksErrors = 0;

        /// <summary>
        /// Reminds wether the current direct Radiographic mode is RAD or not
        /// </summary>
        private bool inRADMode = false;

        /// <summary>
        /// True When the table is aligned, false if it is not, or unknown
        /// </summary>
        private bool isTableAligned = true;

        /// <summary>
        /// Contains the time when the rad button was pressed.
        /// </summary>
        private DateTime radStartTime;

        /// <summary>
        /// Contains the time when the scopy button was pressed.
        /// </summary>
        private DateTime scopyStartTime;

        /// <summary>
        /// Contains the time when the scopy button was released.
        /// </summary>
        private DateTime scopyEndTime;

        /// <summary>
        /// List of delays that exist between the system's reception of the scopy
        /// start radioscopy command, and the release of the A2 relay on the table
        /// in the cumulative mode.
        /// </summary>
        private LinkedList<uint> DRScopyStartValues = new LinkedList<uint>();

        /// <summary>
        /// List of delays that exist between the system's reception of the scopy
        /// start radioscopy command, and the release of the A2 relay on the table
        /// in the accumulative mode.
        /// </summary>
        private LinkedList<uint> RADScopyStartValues = new LinkedList<uint>();

        /// <summary>
        /// Contains the maximum delay that exists between the system's reception of the scopy
        /// start radioscopy command, and the release of the A2 relay on the table in the cumulative mode.
        /// </summary>
        private double DRmaxScopyStartDelay = 0;

        /// <summary>
        /// Contains the maximum delay that exists between the system's reception of the scopy
        /// start radioscopy command, and the release of the A2 relay on the table in the accumulative mode.
        /// </summary>
        private double RADmaxScopyStartDelay = 0;




        ///Variables for the radStart
        /// <summary>
        /// List of delays that exist between the system's reception of the radio
        /// start radiography command, and the release of the A2 relay on the table
        /// </summary>
        private LinkedList<uint> DMRadStartValues = new LinkedList<uint>();

        /// <summary>
        /// List of delays that exist between the system's reception of the radio
        /// start radiography command, and the release of the A2 relay on the table
        /// in the cumulative mode.
        /// </summary>
        private LinkedList<uint> DRRadStartValues = new LinkedList<uint>();

        /// <summary>
        /// List of delays that exist between the system's reception of the radio
        /// start radiography command, and the release of the A2 relay on the table
        /// in the accumulative mode.
        /// </summary>
        private LinkedList<uint> RADRadStartValues = new LinkedList<uint>();


        /// <summary>
        /// Contains the maximum delay that exists between the system's reception of the radio
        /// start radiography command, and the release of the A2 relay on the table.
        /// </summary>
        private double DMmaxRadStartDelay = 0;

        /// <summary>
        /// Contains the maximum delay that exists between the system's reception of the radio
        /// start radiography command, and the release of the A2 relay on the table in the cumulative mode.
        /// </summary>
        private double DRmaxRadStartDelay = 0;

        /// <summary>
        /// Contains the maximum delay that exists between the system's reception of the radio
        /// start radiography command, and the release of the A2 relay on the table in the accumulative mode.
        /// </summary>
        private double RADmaxRadStartDelay = 0;


        ///Variables for the ready start
        /// <summary>
        /// List of delays that exist between the generator's reception of the radio
        /// start radiography command, and the emission of the radiography ready command
        /// to the system.
        /// </summary>
        private LinkedList<uint> DMReadyStartValues = new LinkedList<uint>();

        /// <summary>
        /// List of delays that exist between the generator's reception of the radio
        /// start radiography command, and the emission of the radiography ready command
        /// to the system in the cumulative mode.
        /// </summary>
        private LinkedList<uint> DRReadyStartValues = new LinkedList<uint>();

        /// <summary>
        /// List of delays that exist between the generator's reception of the radio
        /// start radiography command, and the emission of the radiography ready command
        /// to the system in the accumulative mode.
        /// </summary>
        private LinkedList<uint> RADReadyStartValues = new LinkedList<uint>();


        /// <summary>
        /// Contains the maximum delays that exist between the generator's reception of the radio
        /// start radiography command, and the emission of the radiography ready command
        /// to the system.
        /// </summary>
        private double DMmaxReadyStartDelay = 0;

        /// <summary>
        /// Contains the maximum delays that exist between the generator's reception of the radio
        /// start radiography command, and the emission of the radiography ready command
        /// to the system in the cumulative mode.
        /// </summary>
        private double DRmaxReadyStartDelay = 0;

        /// <summary>
        /// Contains the maximum delays that exist between the generator's reception of the radio
        /// start radiography command, and the emission of the radiography ready command
        /// to the system in the accumulative mode.
        /// </summary>
        private double RADmaxReadyStartDelay = 0;

        /// <summary>
        /// Contains the maximum delay that exists between the system's reception of the scopy
        /// end radioscopy command, and the release of the A2 relay on the table.
        /// </summary>
        private double maxScopyEndDelay = 0;

        /// <summary>
        /// List of delays that exist between the system's reception of the scopy
        /// end radioscopy command, and the release of the A2 relay on the table.
        /// </summary>
        private LinkedList<uint> ScopyEndValues = new LinkedList<uint>();

        #endregion

        #region XMArit properties
        /// <summary>
        /// Tells if the space left on the HDD is not enough.
        /// </summary>
        public bool diskIsFull = false;

        /// <summary>
        /// This delegate is used to advertise if the space left on the HDD is enough.
        /// </summary>
        /// <param name="sender">The sender object instance.</param>
        /// <param name="e">The empty EventArgs object.</param>
        public delegate void NotEnoughHDDSpaceHandler(object sender, EventArgs e);

        /// <summary>
        /// This event is launched when the space left on the HDD is not enough.
        /// </summary>
        public event NotEnoughHDDSpaceHandler NotEnoughHDDSpace;

        /// <summary>
        /// This method is called to notify when logs are stopping
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public delegate void LogsStoppedHandler(object sender, EventArgs e);

        /// <summary>
        /// This event is launched when the logs are stopped.
        /// </summary>
        public event LogsStoppedHandler LogsStopped;

        /// <summary>
        /// Used to access Table informations.
        /// </summary>
        private TableInformation myTableInformation = null;

        /// <summary>
        /// Used to access generator informations.
        /// </summary>
        private GeneratorConfiguration myGeneratorInformation = null;

        /// <summary>
        /// Used to access joysticks informations.
        /// </summary>
        private string myJoysticksInformation = null;

        /// <summary>
        /// Used to access TableManagerService informations.
        /// </summary>
        private TableService myTableManager = null;

        /// <summary>
        /// Used to access GeneratorConfigurator informations.
        /// </summary>
        private GeneratorService myGeneratorService = null;

        /// <summary>
        /// Used to access Joysticks informations.
        /// </summary>
        private Joysticks myJoysticksService = null;
        #endregion

        #region constructors
        /// <summary>
        /// Default constructor.
        /// </summary>
        private Logs()
        {
            try
            {
                myApp.ServiceSubscriptionOK += new App.ServiceSubscriptionOKHandler(widgetsDependance_InitInstanciations);
                myApp.SettingsChanged += new App.SettingsChangedHandler(widgetsDependance_Settings);
                logDirectory = PlatinumTools.getCurrentDirectory() + //The directory of the program
                               "\\PlatinumLogs";//the "PlatinumLogs folder

                string todayLogDirectory = getTodayDirectoryName();

                //here zip all the PlatinumLogs files and folders except todays file and folders
                if (!Directory.Exists(todayLogDirectory))
                {
                    PlatinumTools.createDirectory(todayLogDirectory);
                }

                // Folder archiving, deletion of old files and the free-space check run only for
                // the drive that holds logDirectory.
                foreach (DriveInfo d in DriveInfo.GetDrives())
                {
                    string rootName = Directory.GetDirectoryRoot(logDirectory);

                    if (d.RootDirectory.Root.Name.Equals(rootName))
                    {
                        //zip files
                        string[] directories = Directory.GetDirectories(logDirectory);
                        foreach (string directory in directories)
                        {
                            // Every day folder except today's is zipped and then deleted. If the
                            // zip fails, the folder is kept and the next start tries it again.
                            if ((!todayLogDirectory.Equals(directory)))
                            {
                                try
                                {
                                    DirectoryInfo di = new DirectoryInfo(directory);
                                    string dirName = Path.Combine(logDirectory, di.Name + ".zip");
                                    if (File.Exists(dirName))
                                    {
                                        dirName = getZîpFileName(di.Name, 1);
                                    }
                                    PlatinumTools.zipFiles(dirName, directory);
                                    di.Delete(true);
                                }
                                catch (Exception) { }
                            }
                        }


                        string[] files = Directory.GetFiles(logDirectory);
                        foreach (string file in files)
                        {
                            try
                            {
                                FileInfo fi = new FileInfo(file);
                                DateTime now = DateTime.Now;
                                // Only loose files in the logs root are removed after 180 days,
                                // which includes the zip archives made above. Files inside day
                                // folders are not checked here.
                                if ((now.Subtract(fi.LastWriteTime)).TotalDays > 180)
                                {
                                    fi.Delete();
                                }
                            }
                            catch (Exception) { }
                        }

                        try
                        {
                            // The free space is converted from bytes to MB with integer division.
                            // If less than 200 MB is left, diskIsFull stays true and startTheLogs
                            // does not start the writer thread.
                            double freeSpace = Convert.ToDouble(d.AvailableFreeSpace / 1024 / 1024);
                            if (freeSpace < 200)
                            {
                                diskIsFull = true;
                                // This event fires inside the constructor, before Instance has
                                // returned, so only handlers already attached can receive it.
                                if (NotEnoughHDDSpace != null)
                                    NotEnoughHDDSpace(this, new EventArgs());
                            }
                        }
                        catch (Exception) { }
                    }
                }
                startTheLogs();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Unable to start the logs : " + PlatinumTools.getEntireExceptionMessage(ex));
            }
        }

        //singleton pattern of the logs
        private static object locker = new object();
        private static Logs instance;
        public static Logs Instance
        {
            get
            {
                // Double-checked lock: the outer test skips the lock once the instance exists, and
                // the inner test stops two threads that raced past the outer test from both
                // building one.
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
        /// This method is used to start the logs.
        /// </summary>
        private void startTheLogs()
        {
            if (!diskIsFull)
            {
                // The BackgroundWorker is disposed when this block ends, but the work it started
                // keeps running on its own thread. When checkWrites returns, logsEnded is called.
                using (BackgroundWorker wrkFireSensor = new BackgroundWorker())
                {
                    wrkFireSensor.DoWork += new DoWorkEventHandler(checkWrites);
                    wrkFireSensor.RunWorkerCompleted += new RunWorkerCompletedEventHandler(logsEnded);
                    wrkFireSensor.RunWorkerAsync();
                }
            }
        }

        /// <summary>
        /// This method is used to restart the logs.
        /// </summary>
        public void restartLogs()
        {
            // Restarting works only after logsEnded has set logsAreStopped. Before that, the old
            // loop may still be running, and starting a second worker would give two writers.
            if (logsAreStopped)
            {
                stopLogPlease = false;
                logsAreStopped = false;
                startTheLogs();
            }
        }

        /// <summary>
        /// This method is used to get the zip file name.
        /// </summary>       
        /// <param name="name">the zip file name prefix</param>
        /// <param name="idx">the zip file name postfix</param>
        /// <returns>a non-used name for the zip file.</returns>
        private string getZîpFileName(string name, uint idx)
        {
            // The name is tried again with the next index until no such file exists. Example: if
            // name_1.zip and name_2.zip both exist, the result is name_3.zip.
            string path = Path.Combine(logDirectory, name + "_" + idx + ".zip");
            if (File.Exists(path))
            {
                idx++;
                return getZîpFileName(name, idx);
            }
            return path;
        }

        /// <summary>
        /// This method will be executed when the Settings is changed.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">The empty events args.</param>
        private void widgetsDependance_Settings(object sender, EventArgs e)
        {
            // The setting turns on writing perfs.txt, which is rewritten in full on every pass.
            mustWritePerformanceData = Convert.ToBoolean(myApp.settings.PerformanceTests);
        }

        /// <summary>
        /// This method is used to access the APRScriptPath.
        /// </summary>
        public void setAPRScriptPath(string path)
        {
            myAPRScriptPath = path;
        }

        /// <summary>
        /// This method is used to get the id of the thread.
        /// </summary>
        /// <returns>the id of the thread.</returns>
        public string getThreadsID()
        {
            return "Logs (write) thread ID : " + myThreadID;
        }

        /// <summary>
        /// This method is used to write the log file each second.
        /// </summary>
        /// <param name="sender">The object that sended the event (here the background worker).</param>
        /// <param name="e">The event arguments.</param>
        private void checkWrites(object sender, DoWorkEventArgs e)
        {
            myThreadID = "" + System.Threading.Thread.CurrentThread.ManagedThreadId;
            //this method is launched when the entire system starts.
            while (!stopLogPlease)
            {
                DateTime now = DateTime.Now;
                string todayLogDirectory = getTodayDirectoryName();
                if (!Directory.Exists(todayLogDirectory))
                {
                    // A new day directory means every file counter starts again at 1. This way the
                    // first files of the day are named log_1, geneTrace_1 and so on.
                    numberOfCorruptedFiles = 1;
                    numberOfCorruptedTableFiles = 1;
                    numberOfCorruptedGeneratorFiles = 1;
                    numberOfCorruptedJoysticksFiles = 1;
                    numberOfCorruptedUIFiles = 1;
                    numberOfCorruptedMulticonsoleFiles = 1;
                    numberOfCorruptedWorkstationFiles = 1;
                    //if this isn't the case then there is no way we can write our log.
                    PlatinumTools.createDirectory(todayLogDirectory);
                }

                //write the log file
                todayLogPath = getTodayPath(todayLogDirectory, "log", ref numberOfCorruptedFiles,
                                             "xml", maxFileSize);
                bool needSave = false;
                lock (myLogsQueue)
                {
                    if (myLogsQueue.Count > 0) //no need to create while there is no message to write
                    {
                        try
                        {
                            xmlDoc.XmlResolver = null;
                            // The day's XML file is loaded again on every pass that has messages,
                            // so the entries added below go into the current file on disk. If the
                            // file does not exist yet, the catch below creates it and keeps the
                            // queue, so the messages are written on the next pass.
                            xmlDoc.Load(todayLogPath);
                            while (myLogsQueue.Count > 0)
                            {
                                LogsPack pack = myLogsQueue.Dequeue();
                                addLog(pack.myMessage, pack.myEventType, pack.myTime);
                            }
                            needSave = true;
                            myLogsQueue.Clear();
                        }
                        catch (FileNotFoundException) //this is the first event here : so we create the file before saving stuff
                        {
                            createTodayLogFile(todayLogPath);
                        }
                        catch (DirectoryNotFoundException)
                        {
                            PlatinumTools.createDirectory(logDirectory);
                            createTodayLogFile(todayLogPath);
                        }
                        catch (Exception) { numberOfCorruptedFiles++; }
                    }
                }
                // The document is saved outside the queue lock, so callers of addLogEntry are not
                // held up by disk writes.
                if (needSave)
                    xmlDoc.Save(todayLogPath);


                #region generator trace

                try
                {
                    string trace = "";
                    lock (myGeneratorQueue)
                    {
                        //check if a trace is needed sooner
                        while (myGeneratorQueue.Count > 0)
                        {
                            trace = trace + myGeneratorQueue.Dequeue() + Environment.NewLine;
                        }
                        myGeneratorQueue.Clear();
                    }
                    if (!string.IsNullOrEmpty(trace))//otherwise don't write empty traces
                    {
                        string filePath = getTodayPath(todayLogDirectory, "geneTrace", ref numberOfCorruptedGeneratorFiles,
                                             "txt", maxTraceSize);
                        using (myGeneratorWriter = File.AppendText(filePath))
                        {
                            myGeneratorWriter.Write(trace);
                            myGeneratorWriter.Flush();
                            myGeneratorWriter.Close();
                        }
                    }
                }
                catch (Exception ex)
                {
                    addLogEntry("Unable to save generator trace file : " + PlatinumTools.getEntireExceptionMessage(ex), EventTypes.error);
                    numberOfCorruptedGeneratorFiles++;
                }
                #endregion

                #region socket trace

                try
                {
                    string trace = "";
                    lock (mySocketQueue)
                    {
                        //check if a trace is needed sooner
                        while (mySocketQueue.Count > 0)
                        {
                            trace = trace + mySocketQueue.Dequeue() + Environment.NewLine;
                        }
                        mySocketQueue.Clear();
                    }
                    if (!string.IsNullOrEmpty(trace))//otherwise don't write empty traces
                    {
                        string filePath = getTodayPath(todayLogDirectory, "tableTrace", ref numberOfCorruptedTableFiles,
                                             "txt", maxTraceSize);
                        using (myTraceWriter = File.AppendText(filePath))
                        {
                            myTraceWriter.Write(trace);
                            myTraceWriter.Flush();
                            myTraceWriter.Close();
                        }
                    }
                }
                catch (Exception ex)
                {
                    addLogEntry("Unable to save table trace file : " + PlatinumTools.getEntireExceptionMessage(ex), EventTypes.error);
                    numberOfCorruptedTableFiles++;
                }
                #endregion

                #region performance tests

                //write only if performance test is enabled.
                if (mustWritePerformanceData)
                {
                    try
                    {
                        string filePath = Path.Combine(todayLogDirectory, "perfs.txt");
                        string perfValues = "";
                        lock (myPerfsLock)
                        {
                            perfValues += "JOYSTICKS\n";
                            perfValues += "--------------------------------\n";
                            perfValues += "Number of polling loops : " + nbJoysticksLoops + "\n";
                            perfValues += "Polling loops each : " + myApp.settings.freq + "\n";
                            perfValues += "Number of exceed values : " + exceedValues.Count() + "\n";
                            perfValues += "Maximum exceed value : " + maxExceedTime + " ms\n";
                            perfValues += "Average exceed value : " + getAverage(exceedValues) + " ms\n";
                            perfValues += "RS232 IO Errors : " + nbJoysticksErrors + "\n";

                            perfValues += "--------------------------------\n";
                            perfValues += "EXPOSURES - DIRECT MODE\n";
                            perfValues += "--------------------------------\n";
                            perfValues += "Number of direct exposure shots : " + DMRadStartValues.Count() + "\n";
                            perfValues += "Maximum direct exposure emission delay : " + DMmaxRadStartDelay + " ms\n";
                            perfValues += "Average direct exposure emission delay : " + getAverage(DMRadStartValues) + " ms\n";


                            perfValues += "--------------------------------\n";
                            perfValues += "EXPOSURES - RAD MODE\n";
                            perfValues += "--------------------------------\n";
                            perfValues += "Number of RAD exposure shots : " + RADRadStartValues.Count() + "\n";
                            perfValues += "Maximum RAD complete exposure emission delay : " + RADmaxRadStartDelay + " ms\n";
                            perfValues += "Maximum RAD generator ready delay : " + RADmaxReadyStartDelay + " ms\n";
                            perfValues += "Average RAD complete exposure emission delay : " + getAverage(RADRadStartValues) + " ms\n";
                            perfValues += "Average RAD generator ready delay : " + getAverage(RADReadyStartValues) + " ms\n";

                            perfValues += "Number of RAD scopy shots : " + RADScopyStartValues.Count() + "\n";
                            perfValues += "Maximum RAD scopy emission delay : " + RADmaxScopyStartDelay + " ms\n";
                            perfValues += "Average RAD scopy emission delay : " + getAverage(RADScopyStartValues) + " ms\n";


                            perfValues += "--------------------------------\n";
                            perfValues += "EXPOSURES - DR MODE\n";
                            perfValues += "--------------------------------\n";
                            perfValues += "Number of DR exposure shots : " + DRRadStartValues.Count() + "\n";
                            perfValues += "Maximum DR exposure emission delay : " + DRmaxRadStartDelay + " ms\n";
                            perfValues += "Maximum DR generator ready delay : " + DRmaxReadyStartDelay + " ms\n";
                            perfValues += "Average DR exposure emission delay : " + getAverage(DRRadStartValues) + " ms\n";
                            perfValues += "Average DR generator ready delay : " + getAverage(DRReadyStartValues) + " ms\n";

                            perfValues += "Number of DR scopy shots : " + DRScopyStartValues.Count() + "\n";
                            perfValues += "Maximum DR scopy emission delay : " + DRmaxScopyStartDelay + " ms\n";
                            perfValues += "Average DR scopy emission delay : " + getAverage(DRScopyStartValues) + " ms\n";


                            perfValues += "--------------------------------\n";
                            perfValues += "SCOPY RELEASE TIMES\n";
                            perfValues += "--------------------------------\n";
                            perfValues += "Total number of scopy shots : " + (RADScopyStartValues.Count() + DRScopyStartValues.Count()) + "\n";
                            perfValues += "Maximum scopy release delay : " + maxScopyEndDelay + " ms\n";
                            perfValues += "Average scopy release delay : " + getAverage(ScopyEndValues) + " ms\n";

                        }
                        PlatinumTools.writeAllText(filePath, perfValues);
                    }
                    catch (Exception) { mustWritePerformanceData = false; }
                }
                #endregion

                #region protocols test
                string testProtocols = "";
                lock (myProtocolsTesterQueue)
                {
                    while (myProtocolsTesterQueue.Count > 0)
                    {
                        testProtocols = testProtocols + myProtocolsTesterQueue.Dequeue() + Environment.NewLine;
                    }
                    myProtocolsTesterQueue.Clear();
                }
                // The protocols, APR and Tomos writes have no try, so an IO error here ends
                // checkWrites, and logsEnded then stops the logs.
                if (!string.IsNullOrEmpty(testProtocols))
                {
                    string filePath = Path.Combine(todayLogDirectory, "protocolsTestResult.txt");
                    using (myProtocolsTester = File.AppendText(filePath))
                    {
                        myProtocolsTester.Write(testProtocols);
                        myProtocolsTester.Flush();
                        myProtocolsTester.Close();
                    }
                }
                #endregion

                #region APR test
                string testAPR = "";
                lock (myAPRTesterQueue)
                {
                    while (myAPRTesterQueue.Count > 0)
                    {
                        testAPR = testAPR + myAPRTesterQueue.Dequeue() + Environment.NewLine;
                    }
                    myAPRTesterQueue.Clear();
                }
                if (!string.IsNullOrEmpty(testAPR))
                {
                    string filePath = Path.Combine(todayLogDirectory, "tableAPRTestResult.txt");
                    using (myAPRTester = File.AppendText(filePath))
                    {
                        myAPRTester.Write(testAPR);
                        myAPRTester.Flush();
                        myAPRTester.Close();
                    }
                }
                #endregion

                #region Database trace

                string sqlMessage = "";
                lock (myDatabaseQueue)
                {
                    while (myDatabaseQueue.Count > 0)
                    {
                        sqlMessage += myDatabaseQueue.Dequeue();
                    }
                    myDatabaseQueue.Clear();
                }
                if (!string.IsNullOrEmpty(sqlMessage))
                {
                    string version = "version";
                    string id = "id";
                    try
                    {
                        // xmlDoc is replaced here with the APR script document. This works only
                        // because the log pass above reloads xmlDoc from the day's log file before
                        // it adds any entry.
                        xmlDoc = new XmlDocument();
                        xmlDoc.XmlResolver = null;
                        xmlDoc.Load(myAPRScriptPath);
                        XmlNodeList elemList = xmlDoc.GetElementsByTagName(version);
                        bool found = false;
                        foreach (XmlNode elem in elemList)
                        {
                            foreach (XmlAttribute att in elem.Attributes)
                            {
                                // The queries go under every version element whose id attribute
                                // matches the version passed with the last saveDatabaseQuery call.
                                // All queries taken in this pass are filed under that one version,
                                // even if they were queued with different versions.
                                if (att.Name.Equals(id) && att.InnerXml.Equals(myDatabaseVersion))
                                {
                                    found = true;
                                    elem.InnerText = elem.InnerText + sqlMessage;
                                    PlatinumTools.saveXML(xmlDoc, myAPRScriptPath);
                                }
                            }
                        }
                        if (!found)
                        {
                            addLogEntry("Could not load DB script file to save query!", EventTypes.error);
                        }
                    }
                    catch (Exception ex)
                    {
                        addLogEntry("Could not load DB script file to save query! - " + PlatinumTools.getEntireExceptionMessage(ex), EventTypes.error);
                    }
                }

                #endregion

                #region joysticks trace

                try
                {
                    string trace = "";
                    lock (myJoysticksQueue)
                    {
                        //check if a trace is needed sooner
                        while (myJoysticksQueue.Count > 0)
                        {
                            trace = trace + myJoysticksQueue.Dequeue() + Environment.NewLine;
                        }
                        myJoysticksQueue.Clear();
                    }
                    if (!string.IsNullOrEmpty(trace))//otherwise don't write empty traces
                    {
                        string filePath = getTodayPath(todayLogDirectory, "joysticksTrace", ref numberOfCorruptedJoysticksFiles,
                                             "txt", maxTraceSize);
                        using (myJoysticksWriter = File.AppendText(filePath))
                        {
                            myJoysticksWriter.Write(trace);
                            myJoysticksWriter.Flush();
                            myJoysticksWriter.Close();
                        }
                    }
                }
                catch (Exception ex)
                {
                    addLogEntry("Unable to save joysticks trace file : " + PlatinumTools.getEntireExceptionMessage(ex), EventTypes.error);
                    numberOfCorruptedJoysticksFiles++;
                }
                #endregion

                #region Tomos trace

                string tomosTrace = "";
                lock (myTomosQueue)
                {
                    while (myTomosQueue.Count > 0)
                    {
                        tomosTrace = tomosTrace + myTomosQueue.Dequeue() + Environment.NewLine;
                    }
                    myTomosQueue.Clear();
                }
                if (!string.IsNullOrEmpty(tomosTrace))
                {
                    // myTomosTestPath must be set by newTomosFile first. This block has no try, so
                    // a failure here ends the writer loop.
                    using (myTomosTester = File.AppendText(myTomosTestPath))
                    {
                        myTomosTester.Write(tomosTrace);
                        myTomosTester.Flush();
                        myTomosTester.Close();
                    }
                }

                #endregion

                #region UI calls trace

                try
                {
                    string trace = "";
                    lock (myUIQueue)
                    {
                        //check if a trace is needed sooner
                        while (myUIQueue.Count > 0)
                        {
                            trace = trace + myUIQueue.Dequeue() + Environment.NewLine;
                        }
                        myUIQueue.Clear();
                    }
                    if (!string.IsNullOrEmpty(trace))//otherwise don't write empty traces
                    {
                        string filePath = getTodayPath(todayLogDirectory, "uiTrace", ref numberOfCorruptedUIFiles,
                                             "txt", maxTraceSize);
                        using (myUITraceWriter = File.AppendText(filePath))
                        {
                            myUITraceWriter.Write(trace);
                            myUITraceWriter.Flush();
                            myUITraceWriter.Close();
                        }
                    }
                }
                catch (Exception ex)
                {
                    addLogEntry("Unable to save UI calls trace file : " + PlatinumTools.getEntireExceptionMessage(ex), EventTypes.error);
                    numberOfCorruptedUIFiles++;
                }
                #endregion

                #region multiconsole trace

                try
                {
                    string trace = "";
                    lock (myMulticonsoleQueue)
                    {
                        //check if a trace is needed sooner
                        while (myMulticonsoleQueue.Count > 0)
                        {
                            trace = trace + myMulticonsoleQueue.Dequeue() + Environment.NewLine;
                        }
                        myMulticonsoleQueue.Clear();
                    }
                    if (!string.IsNullOrEmpty(trace))//otherwise don't write empty traces
                    {
                        string filePath = getTodayPath(todayLogDirectory, "multiconsoleTrace", ref numberOfCorruptedMulticonsoleFiles,
                                             "txt", maxTraceSize);
                        using (myMulticonsoleTraceWriter = File.AppendText(filePath))
                        {
                            myMulticonsoleTraceWriter.Write(trace);
                            myMulticonsoleTraceWriter.Flush();
                            myMulticonsoleTraceWriter.Close();
                        }
                    }
                }
                catch (Exception ex)
                {
                    addLogEntry("Unable to save Multiconsole trace file : " + PlatinumTools.getEntireExceptionMessage(ex), EventTypes.error);
                    numberOfCorruptedMulticonsoleFiles++;
                }
                #endregion

                #region workstation trace

                try
                {
                    string trace = "";
                    lock (myWorkstationQueue)
                    {
                        //check if a trace is needed sooner
                        while (myWorkstationQueue.Count > 0)
                        {
                            trace = trace + myWorkstationQueue.Dequeue() + Environment.NewLine;
                        }
                        myWorkstationQueue.Clear();
                    }
                    if (!string.IsNullOrEmpty(trace))//otherwise don't write empty traces
                    {
                        string filePath = getTodayPath(todayLogDirectory, "workstationTrace", ref numberOfCorruptedWorkstationFiles,
                                             "txt", maxTraceSize);
                        using (myWorkstationTraceWriter = File.AppendText(filePath))
                        {
                            myWorkstationTraceWriter.Write(trace);
                            myWorkstationTraceWriter.Flush();
                            myWorkstationTraceWriter.Close();
                        }
                    }
                }
                catch (Exception ex)
                {
                    addLogEntry("Unable to save workstation trace file : " + PlatinumTools.getEntireExceptionMessage(ex), EventTypes.error);
                    numberOfCorruptedWorkstationFiles++;
                }
                #endregion

                DateTime dt = DateTime.Now;
                // This is the time spent on this pass, measured from the time taken at the top of
                // the loop. The thread sleeps only for what remains of cycleLength, so one pass
                // starts about every second. Example: a pass of 300 ms is followed by a 700 ms
                // sleep. A pass of 1000 ms or more starts the next pass at once.
                int elapsed = Convert.ToInt32((dt.Subtract(now).TotalMilliseconds));
                if (elapsed < 1000)
                    System.Threading.Thread.Sleep(Convert.ToInt32(cycleLength) - elapsed);
            }
        }
        #endregion

        /// <summary>
        /// this method is used to calculate the average of a list of uint values
        /// </summary>
        /// <param name="exVals">the list to get an average</param>
        /// <returns>the average of the list</returns>
        private static ulong getAverage(LinkedList<uint> exVals)
        {
            ulong toReturn = (ulong)0;
            if (exVals.Count() > 0)
            {
                foreach (uint val in exVals)
                {
                    toReturn += val;
                }
                // The sum is divided as integers before rounding, so the fraction is dropped and
                // Math.Round has nothing left to round. Example: values 3, 4 and 4 sum to 11, and
                // 11 / 3 gives 3, not 4. A list with no values returns 0 instead of dividing by
                // zero.
                toReturn = Convert.ToUInt64(Math.Round(Convert.ToDecimal(toReturn / Convert.ToUInt32(exVals.Count()))));
            }
            return toReturn;
        }

        #region performance tests gunctions
        /// <summary>
        /// Used to specify the direct mode used during the last exposure
        /// </summary>
        public void BELVEVEXAcquisitionMode(bool RADMode)
        {
            inRADMode = RADMode;
        }

        /// <summary>
        /// This method should be called each time the Joysticks service loop is executed.
        /// </summary>
        public void anotherJoysticksLoop()
        {
            nbJoysticksLoops++;
        }

        /// <summary>
        /// Used to specify whether the table is aligned or not.
        /// </summary>
        public void tableIsAligned(bool aligned)
        {
            isTableAligned = aligned;
        }

        /// <summary>
        /// This method can be called when we have completely measured the start radiography time
        /// </summary>
        public void radDone()
        {
            lock (myPerfsLock)
            {
                try
                {
                    DateTime now = DateTime.Now;
                    TimeSpan ts = now.Subtract(radStartTime);

                    //convert the timespan in ms :
                    uint time = Convert.ToUInt32(ts.TotalMilliseconds);
                    processRadStartDelay(time);
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// This method can be called when we have completely measured the ready radiography time
        /// </summary>
        public void generatorReady()
        {
            // A ready delay is recorded only while the joysticks report rad pressed, so a ready
            // signal that comes with no pending rad press is ignored. myJoysticksService is set
            // only after ServiceSubscriptionOK fires.
            if (myJoysticksService.lastCommandsStatus.radPressed)
            {
                lock (myPerfsLock)
                {
                    try
                    {
                        DateTime now = DateTime.Now;
                        TimeSpan ts = now.Subtract(radStartTime);

                        //convert the timespan in ms :
                        uint time = Convert.ToUInt32(ts.TotalMilliseconds);
                        processReadyStartDelay(time);
                    }
                    catch (Exception) { }
                }
            }
        }

        /// <summary>
        /// This method should be called when we have measured the scopy start time.
        /// It should be called when the A2 relay on the table is released
        /// </summary>
        public void scopyDone()
        {
            lock (myPerfsLock)
            {
                try
                {
                    DateTime now = DateTime.Now;
                    TimeSpan ts = now.Subtract(scopyStartTime);

                    //convert the timespan in ms :
                    uint time = Convert.ToUInt32(ts.TotalMilliseconds);
                    processScopyStartDelay(time);
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// This method should be called when we have measured the scopy end time.
        /// It should be called when the A2 relay on the table is released
        /// </summary>
        public void scopyEnded()
        {
            lock (myPerfsLock)
            {
                try
                {
                    DateTime now = DateTime.Now;
                    TimeSpan ts = now.Subtract(scopyEndTime);

                    //convert the timespan in ms :
                    uint time = Convert.ToUInt32(ts.TotalMilliseconds);
                    processScopyEndDelay(time);
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// This method is used to add a scopy start datas.
        /// </summary>
        /// <param name="ms">milliseconds me.ms.</param>
        private void processScopyStartDelay(uint ms)
        {
            // Scopy start samples are kept only while the table is aligned. There is no direct
            // mode bucket for scopy.
            if (isTableAligned)
            {
                if (inRADMode)
                {
                    if (RADmaxScopyStartDelay < ms)
                        RADmaxScopyStartDelay = ms;
                    RADScopyStartValues.AddLast(ms);
                }
                else
                {
                    if (DRmaxScopyStartDelay < ms)
                        DRmaxScopyStartDelay = ms;
                    DRScopyStartValues.AddLast(ms);
                }
            }
        }

        /// <summary>
        /// This method is used to add a scopy end datas.
        /// </summary>
        /// <param name="ms"></param>
        private void processScopyEndDelay(uint ms)
        {

            if (maxScopyEndDelay < ms)
                maxScopyEndDelay = ms;
            ScopyEndValues.AddLast(ms);
        }

        /// <summary>
        /// This method is used to add a rad start datas.
        /// </summary>
        /// <param name="ms">milliseconds me.ms.</param>
        private void processRadStartDelay(uint ms)
        {
            // Samples taken while the table is not aligned count as direct mode (DM), whatever
            // inRADMode holds. Aligned samples are split into RAD or DR by the last acquisition
            // mode.
            if (!isTableAligned)
            {
                if (DMmaxRadStartDelay < ms)
                    DMmaxRadStartDelay = ms;
                DMRadStartValues.AddLast(ms);
            }
            else
            {
                if (inRADMode)
                {
                    if (RADmaxRadStartDelay < ms)
                        RADmaxRadStartDelay = ms;
                    RADRadStartValues.AddLast(ms);
                }
                else
                {
                    if (DRmaxRadStartDelay < ms)
                        DRmaxRadStartDelay = ms;
                    DRRadStartValues.AddLast(ms);
                }
            }
        }

        /// <summary>
        /// This method is used to add a generator ready datas.
        /// </summary>
        /// <param name="ms">milliseconds me.ms.</param>
        private void processReadyStartDelay(uint ms)
        {
            if (!isTableAligned)
            {
                if (DMmaxReadyStartDelay < ms)
                    DMmaxReadyStartDelay = ms;
                DMReadyStartValues.AddLast(ms);
            }
            else
            {
                if (inRADMode)
                {
                    if (RADmaxReadyStartDelay < ms)
                        RADmaxReadyStartDelay = ms;
                    RADReadyStartValues.AddLast(ms);
                }
                else
                {
                    if (DRmaxReadyStartDelay < ms)
                        DRmaxReadyStartDelay = ms;
                    DRReadyStartValues.AddLast(ms);
                }
            }
        }

        public void radPressed()
        {
            radStartTime = DateTime.Now;
        }

        public void scopyPressed()
        {
            scopyStartTime = DateTime.Now;
        }

        public void scopyReleased()
        {
            scopyEndTime = DateTime.Now;
        }

        /// <summary>
        /// This methos is called when our joysticks exceed their poling time.
        /// </summary>
        /// <param name="exceedTime">exceedTime contains the amount of ms the joysticks exceed their polling time.</param>
        public void joysticksExceeded(uint exceedTime)
        {
            lock (myPerfsLock)
            {
                if (exceedTime > maxExceedTime)
                {
                    maxExceedTime = exceedTime;
                }
                exceedValues.AddLast(exceedTime);
            }
        }

        /// <summary>
        /// This method is used to increment the Joysticks RS232 errors counter.
        /// </summary>
        public void joysticksRS232Error()
        {
            nbJoysticksErrors++;
        }
        #endregion

        /// <summary>
        /// This method shold be called when we want to stop the log thrread.
        /// </summary>
        public void stopLogThread()
        {
            // When messages are still queued, the method waits two cycles first so the writer
            // thread can save them. It then sets the stop flag and waits one more cycle so the
            // loop can see the flag and finish its last pass.
            if (myLogsQueue.Count > 0) //no need to create while there is no message to write
            {
                System.Threading.Thread.Sleep(Convert.ToInt32(cycleLength) * 2);
            }
            stopLogPlease = true;
            System.Threading.Thread.Sleep(Convert.ToInt32(cycleLength));
        }

        /// <summary>
        /// This method will be executed when the loggin has ended.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">RunWorkerCompletedEventArgs.</param>
        private void logsEnded(object sender, RunWorkerCompletedEventArgs e)
        {
            logsAreStopped = true;
            if (LogsStopped != null)
                LogsStopped(this, new EventArgs());
        }

        /// <summary>
        /// This method will be executed when the subscription is OK !
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">The empty events args.</param>
        private void widgetsDependance_InitInstanciations(object sender, EventArgs e)
        {
            myTableManager = TableService.Instance;
            myJoysticksService = Joysticks.Instance;
            myGeneratorService = GeneratorService.Instance;

            myTableManager.InformationPacketReceived += new TableService.InformationPacketReceivedHandler(tableInformationReceived);
            myGeneratorService.GeneratorConfigurationReceived += new GeneratorService.GeneratorConfigurationReceivedHandler(generatorInformationReceived);
            myJoysticksService.JoysticksConfigurationReceived += new Joysticks.JoysticksConfigurationReceivedHandler(joysticksInformationReceived);
        }

        /// <summary>
        /// This method is used to receive the event of the table information received.
        /// </summary>
        /// <param name="sender">the sender.</param>
        /// <param name="e">the event args containing the table information.</param>
        private void tableInformationReceived(object sender, ObjectEventArgs<TableInformation> e)
        {
            myTableInformation = e.myParam;
        }

        /// <summary>
        /// This method is used to receive the event of the generator information received.
        /// </summary>
        /// <param name="sender">the sender.</param>
        /// <param name="e">the event args containing the generator information.</param>
        private void generatorInformationReceived(object sender, ObjectEventArgs<GeneratorConfiguration> e)
        {
            myGeneratorInformation = e.myParam;
        }

        /// <summary>
        /// This method is used to receive the event of the joysticks information received.
        /// </summary>
        /// <param name="sender">the sender.</param>
        /// <param name="e">the event args containing the joysticks information.</param>
        private void joysticksInformationReceived(object sender, StringEventArgs e)
        {
            myJoysticksInformation = e.myParam;
        }

        /// <summary>
        /// This method is used to translate an event type integer into its 'writable' name.
        /// </summary>
        /// <param name="eventType">the integer containing event Type.</param>
        /// <returns>the translated name.</returns>
        private static string getEventTypeName(int eventType)
        {
            string toReturn = "";
            if (eventType == EventTypes.error)
                toReturn = "error";
            else if (eventType == EventTypes.rad)
                toReturn = "rad";
            else if (eventType == EventTypes.scopy)
                toReturn = "scopy";
            else if (eventType == EventTypes.angiography)
                toReturn = "angiography";
            else if (eventType == EventTypes.information)
                toReturn = "Information";
            else if (eventType == EventTypes.tomography)
                toReturn = "tomography";
            else
                toReturn = "unknown";
            return toReturn;
        }

        /// <summary>
        /// This method is used to return the current day as a string.
        /// </summary>
        /// <returns></returns>
        public static string getDay()
        {
            // Month and day are not zero-padded, so 5 May 2010 gives "2010_5_5".
            return DateTime.Now.Year + "_" + DateTime.Now.Month + "_" + DateTime.Now.Day;
        }

        /// <summary>
        /// This method is used to return the current day and time as a string.
        /// </summary>
        /// <returns></returns>
        public static string getHour()
        {
            return DateTime.Now.Year + "_" + DateTime.Now.Month + "_" + DateTime.Now.Day + "_" + DateTime.Now.Hour + "h" + DateTime.Now.Minute;
        }

        /// <summary>
        /// This method is used to return the Tomos hour format.
        /// </summary>
        /// <returns></returns>
        public static string getTomosHour()
        {
            return DateTime.Now.Year + "-" + String.Format("{0:00}", DateTime.Now.Month) + "-" + String.Format("{0:00}", DateTime.Now.Day) + "T" + String.Format("{0:00}", DateTime.Now.Hour) + "-" + String.Format("{0:00}", DateTime.Now.Minute) + "-" + String.Format("{0:00}", DateTime.Now.Second);
        }

        /// <summary>
        /// This method is used to enqueue a trace string.
        /// </summary>
        /// <param name="trace">a string containing trace.</param>
        public void writeTrace(string trace)
        {
            lock (mySocketQueue)
            {
                //don't save traces in case of an error 
                if (!diskIsFull && !overloadedTrace && !logsAreStopped)
                {
                    mySocketQueue.Enqueue(trace);
                    //if there are too much trace to write : we let it go only one time
                    if (mySocketQueue.Count > 500)
                    {
                        overloadedTrace = true;
                        addLogEntry("Table communications tracing is too slow - it will be disabled now", EventTypes.information);
                    }
                }
            }
        }

        /// <summary>
        /// This method is used to enqueue a UI trace string.
        /// </summary>
        /// <param name="message">a string containing trace.</param>
        public void writeUITrace(string message)
        {
            lock (myUIQueue)
            {
                //don't save traces in case of an error 
                if (!diskIsFull && !overloadedUITrace && !logsAreStopped)
                {
                    myUIQueue.Enqueue(message);
                    //if there are too much trace to write : we let it go only one time
                    if (myUIQueue.Count > 500)
                    {
                        overloadedUITrace = true;
                        addLogEntry("UI tracing is too slow - it will be disabled now", EventTypes.information);
                    }
                }
            }
        }

        /// <summary>
        /// This method is used to enqueue a multiconsole trace string.
        /// </summary>
        /// <param name="message">a string containing trace.</param>
        public void writeMulticonsoleTrace(string message)
        {
            lock (myMulticonsoleQueue)
            {
                //don't save traces in case of an error 
                if (!diskIsFull && !overloadedMulticonsoleTrace && !logsAreStopped)
                {
                    myMulticonsoleQueue.Enqueue(message);
                    //if there are too much trace to write : we let it go only one time
                    if (myMulticonsoleQueue.Count > 500)
                    {
                        overloadedMulticonsoleTrace = true;
                        addLogEntry("Multiconsole tracing is too slow - it will be disabled now", EventTypes.information);
                    }
                }
            }
        }

        /// <summary>
        /// This method is used to enqueue a workstation trace string.
        /// </summary>
        /// <param name="message">a string containing trace.</param>
        public void writeWorkstationTrace(string message)
        {
            lock (myWorkstationQueue)
            {
                //don't save traces in case of an error 
                if (!diskIsFull && !overloadedWorkstationTrace && !logsAreStopped)
                {
                    myWorkstationQueue.Enqueue(message);
                    //if there are too much trace to write : we let it go only one time
                    if (myWorkstationQueue.Count > 500)
                    {
                        overloadedWorkstationTrace = true;
                        addLogEntry("Workstation tracing is too slow - it will be disabled now", EventTypes.information);
                    }
                }
            }
        }

        /// <summary>
        /// This method is used to enqueue a DB request trace string.
        /// </summary>
        /// <param name="query">a string containing trace.</param>
        public void saveDatabaseQuery(string query, string version)
        {
            lock (myDatabaseQueue)
            {
                if (!logsAreStopped)
                {
                    myDatabaseVersion = version;
                    myDatabaseQueue.Enqueue(query);
                }
            }
        }

        /// <summary>
        /// This method is used to delete the Protocol Test File if it exists.
        /// </summary>
        public void deleteProtocolsTestResultFile()
        {
            try
            {
                string path = Path.Combine(getTodayDirectoryName(), "protocolsTestResult.txt");
                if (File.Exists(path))
                {
                    PlatinumTools.deleteFile(path);
                }
            }
            catch (Exception ex)
            {
                addLogEntry("Unable to delete protocolTestResult file - " + PlatinumTools.getEntireExceptionMessage(ex), EventTypes.error);
            }
        }

        /// <summary>
        /// This method is used to create a new TOMOS trace file
        /// </summary>
        public void newTomosFile()
        {
            myTomosTestPath = Path.Combine(getTodayDirectoryName(), "tomos_" + getHour() + ".txt");
        }

        /// <summary>
        /// This command writes the current parameters in DR
        /// </summary>
        public void writeCurrentTomosInfos(ushort exposureNb)
        {
            if (!diskIsFull && !logsAreStopped)
            {
                lock (myTomosQueue)
                {
                    // The grid counts as out when the grid information is 0, or when the grid
                    // support state is not one of the states accepted for MachineType 2 (4 or 2)
                    // or for MachineType 1 (2 or 3). Other machine types depend only on the grid
                    // information.
                    bool gridOut = (myTableManager.myGridInformation == 0 ||
                                     ((Convert.ToUInt16(myApp.settings.MachineType) == 2 && myTableManager.myGridSupportState != 4 && myTableManager.myGridSupportState != 2) ||
                                      (Convert.ToUInt16(myApp.settings.MachineType) == 1 && myTableManager.myGridSupportState != 2 && myTableManager.myGridSupportState != 3)));
                    TablePositions pos = myTableManager.getCurrentTablePositions();

                    myTomosQueue.Enqueue("EXPOSURE " + exposureNb + Environment.NewLine +
                                     "GENERATOR SETTINGS : " + Environment.NewLine +
                                     "kV=" + CorrespondanceTables.Instance.lastRadioParameters.kVp + Environment.NewLine +
                                     "mA=" + CorrespondanceTables.Instance.lastRadioParameters.mA + Environment.NewLine +
                                     "mAs=" + CorrespondanceTables.Instance.lastRadioParameters.mAs + Environment.NewLine +
                                     "ms=" + CorrespondanceTables.Instance.lastRadioParameters.ms + Environment.NewLine +
                                     "Focal spot size=" + CorrespondanceTables.Instance.lastRadioParameters.FocusSelection + Environment.NewLine +
                                     "Exposure technique=" + CorrespondanceTables.Instance.lastRadioParameters.ExposureTechnic + Environment.NewLine +
                                     "Magnification=" + CorrespondanceTables.Instance.lastFluoroParameters.Magnification + Environment.NewLine +
                                     "TABLE SETTINGS : " + Environment.NewLine +
                                     "Grid used=" + !gridOut + Environment.NewLine +
                                     "Collimator filter=" + PlatinumIDs.CollimatorFilters.getName(Convert.ToInt32(myTableManager.myCollimatorFilterID)) + Environment.NewLine +
                                     "Collimator aperture (mm)=" + pos.ColCross.axisPosition / pos.ColCross.unit.myMultiplyFactor + "x" + pos.ColLong.axisPosition / pos.ColLong.unit.myMultiplyFactor + Environment.NewLine +
                                     "Column position (mm)=" + pos.Column.axisPosition / pos.Column.unit.myMultiplyFactor + Environment.NewLine +
                                     "Tube angle (°)=" + pos.tube.axisPosition / pos.tube.unit.myMultiplyFactor + Environment.NewLine +
                                     "SFD position (mm)=" + pos.flapPanel.axisPosition / pos.flapPanel.unit.myMultiplyFactor + Environment.NewLine +
                                     "Focal position (mm)=" + pos.focal.axisPosition / pos.focal.unit.myMultiplyFactor + Environment.NewLine);
                }
            }
        }

        /// <summary>
        /// This method is used to enqueue a test Protocol trace string.
        /// </summary>
        /// <param name="trace">a string containing trace.</param>
        public void writeProtocolsTestResult(string trace)
        {
            lock (myProtocolsTesterQueue)
            {
                //don't save traces in case of an error 
                if (!diskIsFull && !logsAreStopped)
                {
                    myProtocolsTesterQueue.Enqueue(trace);
                }
            }
        }

        /// <summary>
        /// This method is used to enqueue a generator trace string.
        /// </summary>
        /// <param name="trace">a string containing trace.</param>
        public void writeGeneratorTrace(string trace)
        {
            lock (myGeneratorQueue)
            {
                //don't save traces in case of an error 
                if (!diskIsFull && !overloadedGeneratorTrace && !logsAreStopped)
                {
                    myGeneratorQueue.Enqueue(trace);
                    //if there are too much trace to write : we let it go only one time
                    if (myGeneratorQueue.Count > 500)
                    {
                        overloadedGeneratorTrace = true;
                        addLogEntry("Generator communications tracing is too slow - it will be disabled now", EventTypes.information);
                    }
                }
            }
        }

        /// <summary>
        /// This method is used to enqueue a joysticks trace string.
        /// </summary>
        /// <param name="trace">a string containing trace.</param>
        public void writeJoysticksTrace(string trace)
        {
            lock (myJoysticksQueue)
            {
                //don't save traces in case of an error 
                if (!diskIsFull && !overloadedJoysticksTrace && !logsAreStopped)
                {
                    myJoysticksQueue.Enqueue(trace);
                    //if there are too much trace to write : we let it go only one time
                    if (myJoysticksQueue.Count > 500)
                    {
                        overloadedJoysticksTrace = true;
                        addLogEntry("Joysticks communications tracing is too slow - it will be disabled now", EventTypes.information);
                    }
                }
            }
        }

        #region internal calculation methods
        /// <summary>
        /// This method is used to create and day's log file.
        /// </summary>
        /// <param name="todayLog">today log file path</param>
        private void createTodayLogFile(string todayLog)
        {
            //here we need to create a the xml file that will be filled during the day
            using (XmlTextWriter textWriter = new XmlTextWriter(todayLog, System.Text.Encoding.UTF8))
            {
                DateTime now = DateTime.Now;
                textWriter.Formatting = Formatting.Indented;
                //creation of the xml document
                textWriter.WriteStartDocument();
                //write day of the log as first xml attribute
                textWriter.WriteStartElement("date");
                textWriter.WriteAttributeString("day", Convert.ToString(now.Day));
                textWriter.WriteAttributeString("month", Convert.ToString(now.Month));
                textWriter.WriteAttributeString("year", Convert.ToString(now.Year));
                textWriter.WriteAttributeString("logSoftwareVersion", myApp.Version);
                textWriter.WriteEndElement();
                //end of the xml doc.
                textWriter.WriteEndDocument();
            }
        }

        /// <summary>
        /// This method is used to create the path of the today logFile.
        /// </summary>
        /// <returns>Today's logFile path.</returns>
        private string getTodayDirectoryName()
        {
            DateTime now = DateTime.Now;
            // The folder name is day_month_year with no padding. The date is read again on each
            // call, so after midnight a new folder is used.
            return Path.Combine(logDirectory, now.Day + "_" + now.Month + "_" + now.Year);
        }

        /// <summary>
        /// This method is used to create the today path of the different trace files.
        /// </summary>
        /// <param name="todayLogDirectory">The name of the current file directory.</param>
        /// <param name="fileNamePrefix">The prefix of the file.</param>
        /// <param name="fileCurrentPostfix">The postfix of the file.</param>
        /// <param name="fileExtension">The extension of the file.</param>
        /// <param name="maxFileSizeBytes">The maximum size of the file.</param>
        /// <returns>Today's trace file path.</returns>
        private string getTodayPath(string todayLogDirectory, string fileNamePrefix, ref int fileCurrentPostfix,
                                    string fileExtension, uint maxFileSizeBytes)
        {
            // Example: if geneTrace_1.txt is larger than maxFileSizeBytes, the counter is raised
            // and geneTrace_2.txt is tried next. The counter is passed by ref so the caller's
            // field keeps the new number. A file counts as full only when it is strictly larger
            // than the limit, and a file that does not exist is returned as it is.
            string path = Path.Combine(todayLogDirectory, fileNamePrefix + "_" + fileCurrentPostfix + "." + fileExtension);
            FileInfo fi = new FileInfo(path);
            if (fi.Exists)
            {
                if ((ulong)fi.Length > maxFileSizeBytes)
                {
                    fileCurrentPostfix++;
                    return getTodayPath(todayLogDirectory, fileNamePrefix,
                                        ref fileCurrentPostfix, fileExtension, maxFileSizeBytes);
                }
            }
            return path;
        }

        /// <summary>
        /// This method is used to add a log entry to the logs.
        /// </summary>
        /// <param name="message">the message.</param>
        /// <param name="eventType">the type of the event.</param>
        public void addLogEntry(string message, int eventType)
        {
            lock (myLogsQueue)
            {
                if (!diskIsFull)
                {
                    if (!logsAreStopped)
                    {
                        myLogsQueue.Enqueue(new LogsPack(message, eventType, DateTime.Now));
                    }
                }
            }
        }

        /// <summary>
        /// This method is used to get the list of locks as a string.
        /// </summary>
        /// <returns>a string containing the list of locks.</returns>
        public string getLocksList()
        {
            lock (myLockedObjects)
            {
                string lockedObjects = "";
                foreach (string toAppend in myLockedObjects)
                {
                    lockedObjects += toAppend;
                }
                return lockedObjects;
            }
        }

        /// <summary>
        /// This method is used to add a log when a new entry is written.
        /// </summary>
        /// <param name="message">The message of the log.</param>
        /// <param name="eventType">the type of the event.</param>
        /// <param name="now">the time corresponding to the time of the creation.</param>
        private void addLog(string message, int eventType, DateTime now)
        {
            // A message equal to the one written just before is skipped. Only back-to-back repeats
            // are dropped, because lastWritten keeps only the last message.
            if (!message.Equals(lastWritten))//if message is diffferent from last one : we added it to avoid repeating.
            {
                XmlNode root = xmlDoc.DocumentElement;
                //creation step : we create the logLine here and we will add it under the global log node
                XmlElement logLine = xmlDoc.CreateElement("message");

                //then creation of the time node with its attribute
                XmlElement time = xmlDoc.CreateElement("time");
                time.SetAttribute("hour", Convert.ToString(now.Hour));
                time.SetAttribute("minute", Convert.ToString(now.Minute));
                time.SetAttribute("second", Convert.ToString(now.Second));
                time.SetAttribute("milliSecond", Convert.ToString(now.Millisecond));

                //then creation of the equipements configuration fisr child
                XmlElement config = xmlDoc.CreateElement("config");
                config.SetAttribute("PlatinumView", myApp.Version);
                // Each version attribute is written only after its service has sent its
                // information, so early entries may lack them.
                if (myTableInformation != null)
                {
                    config.SetAttribute("mover", myTableInformation.moverVersion);
                    config.SetAttribute("plc", myTableInformation.m32Version);
                    config.SetAttribute("IOBoard", myTableInformation.interfaceRXVersion);
                }
                if (myJoysticksInformation != null)
                {
                    config.SetAttribute("joysticksFirmware", myJoysticksInformation);
                }
                if (myGeneratorInformation != null)
                {
                    config.SetAttribute("geneSoftwareRev", myGeneratorInformation.SoftwareRevision);
                }

                XmlElement tagEvent = xmlDoc.CreateElement("event");
                string eventTypeName = getEventTypeName(eventType);
                tagEvent.SetAttribute("type", eventTypeName);
                XmlText text = xmlDoc.CreateTextNode("event");
                text.Value = message;

                //appending tree.
                root.AppendChild(logLine);
                logLine.AppendChild(time);
                logLine.AppendChild(config);
                logLine.AppendChild(tagEvent);
                tagEvent.AppendChild(text);

                lastWritten = message;
            }
        }
        #endregion
    }
}
