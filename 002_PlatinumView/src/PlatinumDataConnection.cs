/*
 * Connects PlatinumView to its PostgreSQL database through Npgsql, building connection strings
 * from the application settings. tryCreateDatabase first probes the server through the "postgres"
 * system database, then opens the configured database, or creates it when that open fails,
 * isolates the script file, adds plpgsql and restores content from the modified script. The
 * resulting connection is kept in myConnection, which openDBConnexion, closeDBConnexion and
 * getExecuteNonQuery share, so it must be reopened on the right database before each command.
 * resetDatabaseContent archives the current script files under timestamped names, restores the
 * original script and rebuilds the database. downgradeFailed lets the user choose between that
 * reset and a shutdown.
 */
using System;
using Npgsql;
using System.Windows;
using System.IO;
using System.ServiceProcess;
using System.Management;
using System.Runtime.InteropServices;
using System.Xml;
using PlatinumView;


namespace PlatinumView
{
    public partial class PlatinumDataConnection : IDisposable
    {
        #region Events

        public event CloseAllConnexionsHandler CloseAllConnexions;
        public event ScriptTestSucceededHandler ScriptTestSucceeded;
        public event TestDatabaseDroppedHandler TestDatabaseDropped;
        public event DatabaseDroppedHandler DatabaseDropped;
        public event CurrentTestDatabaseVersionHandler CurrentTestDatabaseVersion;
        public event CurrentDatabaseVersionHandler CurrentDatabaseVersion;
        public event CurrentScriptVersionHandler CurrentScriptVersion;
        public event UpdateScriptSuccessfulOnTestDatabaseHandler UpdateScriptSuccessfulOnTestDatabase;
        public event UpdateScriptSuccessfulOnDatabaseHandler UpdateScriptSuccessfulOnDatabase;
        public event SequenceTestSucceededHandler SequenceTestSucceeded;
        public event OriginalScriptRecreationSucceededHandler OriginalScriptRecreationSucceeded;
        public event ModifiedScriptRecreationSucceededHandler ModifiedScriptRecreationSucceeded;
        public event InitialScriptSuccessfulOnTestDatabaseHandler InitialScriptSuccessfulOnTestDatabase;
        public event InitialScriptSuccessfulOnDatabaseHandler InitialScriptSuccessfulOnDatabase;
        /// <summary>
        /// Raised by tryCreateDatabase, with empty EventArgs, when the database is absent and
        /// creation is skipped because multiconsoleMode is 2.
        /// </summary>
        public event DatabaseConnectFailureHandler DatabaseConnectFailure;

        #endregion

        // Instance for getting application settings
        private App myApp = (App)App.Current;
        // Version required by PlatinumView
        private const int requiredVersion = 24;
        private bool isRunningIDTest;
        /// <summary>
        /// Single shared connection; getExecuteNonQuery runs commands on it, so each command is
        /// built only after openDBConnexion has pointed it at the intended database.
        /// </summary>
        private NpgsqlConnection myConnection;
        /// <summary>
        /// Set true only when the configured database opens directly; the creation path returns
        /// true without setting it.
        /// </summary>
        public Boolean isConnected;
        private Boolean isUsingTestDatabase;
        private String myScriptPath;
        private String myAPRScriptPath;
        // rootPath = "C:\Program Files\PlatinumView" or something else.
        private String rootPath;
        private int myCurrentVersion;
        private XmlDocument xmlDoc = new XmlDocument();
        private Logs myLogs = Logs.Instance;
        public string nominalMagID = "Nominal";

        #region Constructors

        /// <summary>
        /// Paths are built from the current directory, so if rootPath is C:\X, the main script is
        /// C:\X\PlatinumDataScript.sql; the APR path is also handed to the shared Logs instance.
        /// </summary>
        public PlatinumDataConnection()
        {
            this.rootPath = PlatinumTools.getCurrentDirectory();
            this.myScriptPath = this.rootPath + "\\PlatinumDataScript.sql";
            this.myAPRScriptPath = this.rootPath + "\\PlatinumAPRDataScript.sql";
            this.myLogs.setAPRScriptPath(this.myAPRScriptPath);
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Returns true when the configured database opened or was created, even if the later
        /// restore failed. Returns false when the status is explicitly false, the server probe
        /// fails, creation throws, or the console is in mode 2.
        /// </summary>
        public bool tryCreateDatabase()
        {
            // Targets the "postgres" system database, so server address and credentials are
            // checked whether or not DBName exists yet; Pooling=false makes each close drop the
            // physical connection.
            string dbConnectionString = "Pooling=false;Server=" + this.myApp.settings.DBServerIP + ";Port=" + this.myApp.settings.DBPort + ";Database=postgres;User ID=" + this.myApp.settings.DBLogin + ";Password=" + this.myApp.settings.DBPassword + ";CommandTimeout=60;";

            // A null status counts as unknown and is allowed; only an explicit false skips all
            // work.
            if (this.myApp.getDatabaseStatus() == null || Convert.ToBoolean(this.myApp.getDatabaseStatus()))
            {
                if (this.openDBConnexion(dbConnectionString))
                {
                    // The probe connection is closed at once; it only proves the server is
                    // reachable.
                    this.closeDBConnexion();

                    // Connecting to PlatinumData Database
                    try
                    {
                        dbConnectionString = "Pooling=false;Server=" + this.myApp.settings.DBServerIP + ";Port=" + this.myApp.settings.DBPort + ";Database=" + this.myApp.settings.DBName + ";User ID=" + this.myApp.settings.DBLogin + ";Password=" + this.myApp.settings.DBPassword + ";CommandTimeout=60;";
                        this.myConnection = new NpgsqlConnection(dbConnectionString);
                        // Open a connexion
                        this.myConnection.Open();
                        this.isConnected = true;
                        return true;
                    }
                    // In case of database not existing, create it with the provided login
                    catch (System.Exception)
                    {
                        // Any exception while opening DBName is treated as the database not
                        // existing.
                        this.closeDBConnexion();
                        // Creation runs unless multiconsoleMode is 2; in that mode the database is
                        // only logged as unavailable and DatabaseConnectFailure is raised.
                        if (this.myApp.settings.multiconsoleMode != 2 || this.myApp.settings.multiconsoleMode == null)
                        {
                            try
                            {
                                // Connect to system database
                                dbConnectionString = "Pooling=false;Server=" + this.myApp.settings.DBServerIP + ";Port=" + this.myApp.settings.DBPort + ";Database=postgres;User Id=" + this.myApp.settings.DBLogin + ";Password=" + this.myApp.settings.DBPassword + ";CommandTimeout=60;";
                                this.openDBConnexion(dbConnectionString);
                                // Creating new (empty) database
                                String requeteCreate = "CREATE DATABASE \"" + Convert.ToString(this.myApp.settings.DBName).Replace("\"", "\"\"") + "\" WITH OWNER = \"" + Convert.ToString(this.myApp.settings.DBLogin).Replace("\"", "\"\"") + "\" ENCODING = 'UTF8' CONNECTION LIMIT = -1;";
                                this.myLogs.addLogEntry("First PlatinumView run : trying to create Database with : " + requeteCreate + "and server : " + this.myApp.settings.DBServerIP + ":" + this.myApp.settings.DBPort, 6);
                                NpgsqlCommand command = new NpgsqlCommand(requeteCreate, this.myConnection);
                                using (command)
                                {
                                    this.getExecuteNonQuery(command);
                                }

                                // Isolating DBScript file
                                this.isolateDBScriptFile(false);
                                this.myLogs.addLogEntry("PlatinumData database and associated script file successfully created !", 6);
                                this.closeDBConnexion();

                                // Restoring database
                                dbConnectionString = "Pooling=false;Server=" + this.myApp.settings.DBServerIP + ";Port=" + this.myApp.settings.DBPort + ";Database=" + this.myApp.settings.DBName + ";User Id=" + this.myApp.settings.DBLogin + ";Password=" + this.myApp.settings.DBPassword + ";CommandTimeout=60;";
                                // CREATE DATABASE ran on the system database, so the connection is
                                // reopened on the new database before the language and restore
                                // steps touch it.
                                this.openDBConnexion(dbConnectionString);

                                // Adding plpgsql language into database
                                try
                                {
                                    // This fails when plpgsql is already installed, as recent
                                    // PostgreSQL servers do by default; that failure is ignored.
                                    NpgsqlCommand commandLanguage = new NpgsqlCommand("create language plpgsql", this.myConnection);
                                    using (commandLanguage)
                                    {
                                        this.getExecuteNonQuery(commandLanguage);
                                    }
                                }
                                catch (System.Exception) { }

                                // Restoring database after creating it
                                // True because we already know that the database has just been created and is empty

                                try
                                {
                                    // Passes true because the database was just created and is
                                    // empty, unlike resetDatabaseContent, which passes false.
                                    this.restoreDatabaseFromModifiedScript(true, false);
                                }
                                catch (System.Exception exception)
                                {
                                    // A restore error is logged at level 1 but does not change the
                                    // true result.
                                    this.myLogs.addLogEntry(PlatinumTools.getEntireExceptionMessage(exception), 1);
                                }


                                return true;
                            }
                            catch (System.Exception exception)
                            {
                                // Any failure from reconnecting, CREATE DATABASE or script
                                // isolation ends here and returns false.
                                this.myLogs.addLogEntry("Unable to create and upgrade '" + this.myApp.settings.DBName + "' database to last version! - " + PlatinumTools.getEntireExceptionMessage(exception), 1);
                                return false;
                            }
                        }
                        else
                        {
                            this.myLogs.addLogEntry("Distant console database is not created and cannot be used for now!", 1);
                            if (this.DatabaseConnectFailure != null)
                                this.DatabaseConnectFailure.Invoke(this, new EventArgs());
                            return false;
                        }
                    }
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Archives both script files, reinstalls the original script as the main one and rebuilds
        /// the database from it.
        /// </summary>
        private void resetDatabaseContent()
        {
            if (File.Exists(myAPRScriptPath))
            {
                FileInfo report = new FileInfo(myAPRScriptPath);
                DateTime dateTime = DateTime.Now;
                // Fields are not zero-padded and stop at the minute, so two resets in the same
                // minute produce the same name.
                string fileName = dateTime.Day + "_" + dateTime.Month + "_" + dateTime.Year + "_" + dateTime.Hour + "h" + dateTime.Minute;
                string newReportName = rootPath + "\\PlatinumAPRDataScript_" + fileName + ".sql";

                // On a clash, the older archive is deleted so the move can proceed.
                if (File.Exists(newReportName))
                {
                    PlatinumTools.deleteFile(newReportName);
                }

                PlatinumTools.moveFileTo(report, newReportName);
            }

            if (File.Exists(myScriptPath))
            {
                FileInfo report = new FileInfo(myScriptPath);
                DateTime dateTime = DateTime.Now;
                string fileName = dateTime.Day + "_" + dateTime.Month + "_" + dateTime.Year + "_" + dateTime.Hour + "h" + dateTime.Minute;
                string newReportName = rootPath + "\\PlatinumDataScript_" + fileName + ".sql";

                if (File.Exists(newReportName))
                {
                    PlatinumTools.deleteFile(newReportName);
                }

                PlatinumTools.moveFileTo(report, newReportName);
            }

            // Runs after both scripts have been moved aside, so any earlier modified script is
            // already archived.
            createEmptyModifiedScript();

            string initialScriptPath = rootPath + "\\PlatinumDataScript_original.sql";
            FileInfo initialScript = new FileInfo(initialScriptPath);

            // Clears myScriptPath before the original script is copied into place.
            if (File.Exists(myScriptPath))
            {
                PlatinumTools.deleteFile(myScriptPath);
            }

            PlatinumTools.copyFileTo(initialScript, myScriptPath, false);

            // Rebuilds the database from the freshly copied original script.
            restoreDatabaseFromModifiedScript(false, false);
        }

        /// <summary>
        /// Shows error ET116 with the upgrade/downgrade title; the user's choice is handled in the
        /// callback rather than here.
        /// </summary>
        private void downgradeFailed()
        {
            ErrorWindow errorWindow = new ErrorWindow(2, 1, "ET116 : " + this.myApp.myLanguageSettings.traductions.tableError116, this.myApp.myLanguageSettings.traductions.upgradeDowngradeTitle, 5);
            errorWindow.ResultAvailable += delegate(object win, IntEventArgs result)
            {
                // Result 2 resets the database content; every other result ends the application.
                if (result.myParam == 2)
                {
                    this.resetDatabaseContent();
                }
                else
                {
                    // Thrown inside the ResultAvailable handler, so it surfaces wherever the
                    // window raises that event, not from downgradeFailed itself.
                    throw new ShutdownException();
                }
            };
            // Display is delegated to the shared popup manager; downgradeFailed returns before the
            // user answers.
            PopupWindowsManager.Instance.displayWindow(errorWindow);
        }

        #endregion

    }
}
