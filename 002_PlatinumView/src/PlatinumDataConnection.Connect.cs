/*
 * Opens the database connection and brings the stored schema version in line with the version this
 * build requires. connect builds a connection string from the settings and opens it when the
 * database status allows. When a version check is requested and the console is not a slave, it
 * compares the stored version with requiredVersion. A higher stored version prompts the user, and
 * the window's callback trims the APR script, checks the base script and rebuilds the database. A
 * lower one runs an incremental upgrade that falls back to a full rebuild. myCurrentVersion,
 * xmlDoc and the script paths are shared with the partial class's other members.
 */
#region references

using System;
using System.Collections.Generic;
using System.IO;
using System.Net.NetworkInformation;
using System.Net.Security;
using System.Net.Sockets;
using System.Windows.Forms;
using System.Xml;
using System.Runtime.Serialization.Json;
using System.Runtime.InteropServices;
using System.Linq;
using System.Windows.Threading;

#endregion

namespace PlatinumView
{
	/// <summary>
	/// Database connection and IO handler
	/// Grants access to the PostgreSQL database
	/// Load the SQL script that creates the database
	/// Creates database when necessary
	/// Handles database update on request
	/// Insert various data (alarm incidents, supervision data incidents, WAF events)
	/// </summary>
	public partial class PlatinumDataConnection : IDisposable
	{
        /// <summary>
        /// Entry point for connecting; hasToCheckVersion decides whether a version mismatch is
        /// acted on or the version is only read into myCurrentVersion.
        /// </summary>
        public void connect(Boolean hasToCheckVersion)
        {
            // Pooling is disabled and each command gets a 60 second timeout; the server, port,
            // database name and credentials all come straight from myApp.settings.
            string myConnection = "Pooling=false;Server=" + myApp.settings.DBServerIP + ";Port=" + myApp.settings.DBPort + ";Database=" + myApp.settings.DBName + ";User ID=" + myApp.settings.DBLogin + ";Password=" + myApp.settings.DBPassword + ";CommandTimeout=60;";
            // A status of null (not yet known) or one that converts to true lets the connection
            // proceed; a status converting to false skips everything, leaving myCurrentVersion as
            // it was.
            if (myApp.getDatabaseStatus() == null || Convert.ToBoolean(myApp.getDatabaseStatus()))
            {
                // If opening fails, no version is read and no migration is attempted.
                if (openDBConnexion(myConnection))
                {
                    if (hasToCheckVersion)
                    {
                        //Only platinumLite computers don't have sql databases
                        if (myApp.settings.multiconsoleMode == null || myApp.settings.multiconsoleMode != PlatinumIDs.MulticlientsModes.SlaveConsole)
                        {
                            // Stored in the field rather than a local because the downgrade
                            // callback below reads it later, when the user answers the window.
                            myCurrentVersion = getDatabaseVersion();
                            if (myCurrentVersion == requiredVersion) //No upgrade necessary
                            {
                                //nothing to do
                            }

                            else if (myCurrentVersion > requiredVersion) //Database needs a downgrade
                            {
                                // The downgrade work is not done here but inside the
                                // ResultAvailable handler, so it runs only when the window reports
                                // a result.
                                ErrorWindow myWindow = new ErrorWindow(2, 0, "ET115 : " + myApp.myLanguageSettings.traductions.tableError115, myApp.myLanguageSettings.traductions.upgradeDowngradeTitle, 5);
                                myWindow.ResultAvailable += new ErrorWindow.ResultAvailableHandler(delegate(object win, IntEventArgs result)
                                {
                                    // Only a result of 2 starts the downgrade; any other answer
                                    // throws ShutdownException from inside the handler.
                                    if (result.myParam == 2)
                                    {
                                        myLogs.addLogEntry("Downgrading database from version " + myCurrentVersion + " to " + requiredVersion, EventTypes.information);
                                        // status gates each following stage; once a stage sets it
                                        // false, later stages are skipped and downgradeFailed is
                                        // called instead.
                                        bool status = true;

                                        //Start by modifying the APR script
                                        if (File.Exists(myAPRScriptPath))
                                        {
                                            //Create a backup first
                                            System.IO.FileInfo fileToBackup = new System.IO.FileInfo(myAPRScriptPath);
                                            DateTime date = DateTime.Now;
                                            // Fields are not zero-padded and stop at the minute,
                                            // e.g. day 5, month 3, hour 14, minute 7 gives
                                            // "5_3_<year>_14h7", so two downgrades in the same
                                            // minute produce the same name.
                                            string timestamp = date.Day + "_" + date.Month + "_" + date.Year + "_" + date.Hour + "h" + date.Minute;
                                            string backupFileAPR = rootPath + @"\PlatinumAPRDataScript_" + timestamp + ".sql";
                                            //Only backup if no file with same name already exists
                                            if (!File.Exists(backupFileAPR))
                                            {
                                                PlatinumTools.copyFileTo(fileToBackup, backupFileAPR, false);
                                            }

                                            try
                                            {
                                                //Now we'll start the procedure to remove all unnecessary commands from the script
                                                string sqlCommandMarker = "version";
                                                string sqlVersionNumber = "id";
                                                xmlDoc = new XmlDocument();
                                                xmlDoc.Load(myAPRScriptPath);
                                                // Matching nodes are collected first and removed
                                                // afterwards, since GetElementsByTagName returns a
                                                // live list that would change while being
                                                // enumerated.
                                                HashSet<XmlNode> revisionsToRemove = new HashSet<XmlNode>();
                                                //Remove all nodes above requiredVersion
                                                XmlNodeList list = xmlDoc.GetElementsByTagName(sqlCommandMarker);
                                                foreach (XmlNode node in list)
                                                {
                                                    foreach (XmlAttribute att in node.Attributes)
                                                    {
                                                        if (att.Name.Equals(sqlVersionNumber))
                                                        {
                                                            // The id attribute must be an integer; a non-numeric
                                                            // value makes Convert.ToInt32 throw, which the catch
                                                            // below turns into status = false.
                                                            int id = Convert.ToInt32(att.InnerXml);
                                                            // Example: with requiredVersion 12 and version ids
                                                            // 10 to 14, only the nodes with ids 13 and 14 are
                                                            // queued for removal.
                                                            if (id > requiredVersion)
                                                            {
                                                                revisionsToRemove.Add(node);
                                                            }
                                                        }
                                                    }
                                                }

                                                foreach (XmlNode node in revisionsToRemove)
                                                {
                                                    // RemoveChild on the document element expects each
                                                    // version element to be a direct child of the root;
                                                    // a nested one makes it throw, and the catch marks
                                                    // the downgrade as failed.
                                                    xmlDoc.DocumentElement.RemoveChild(node);
                                                }
                                                // Overwrites the APR script in place; the
                                                // timestamped copy made above is the only earlier
                                                // version kept.
                                                PlatinumTools.saveXML(xmlDoc, myAPRScriptPath);
                                            }
                                            catch (Exception ex)
                                            {
                                                myLogs.addLogEntry("Unable to delete XML DB tags for downgrade procedure - " + PlatinumTools.getEntireExceptionMessage(ex), EventTypes.error);
                                                status = false;
                                            }
                                        }
                                        else
                                        {
                                            myLogs.addLogEntry("Downgrade procedure impossible - Modified script doesn't exist!", EventTypes.error);
                                            status = false;
                                        }

                                        //Now we need to check if the base file truly is the original one (no DB reset happened before downgrading)
                                        if (status)
                                        {
                                            // The base script is compared with this stored
                                            // original; both files must exist, otherwise the check
                                            // cannot be made and the downgrade is abandoned.
                                            string script = rootPath + @"\PlatinumDataScript_original.sql";
                                            if (File.Exists(myScriptPath) && File.Exists(script))
                                            {
                                                string scriptModified = File.ReadAllText(myScriptPath);
                                                string scriptOriginal = File.ReadAllText(script);
                                                // Any textual difference is taken to mean the base
                                                // script was regenerated, so rebuilding from it
                                                // would not give the older schema.
                                                if (!scriptModified.Equals(scriptOriginal))
                                                {
                                                    myLogs.addLogEntry("Downgrade procedure impossible - Base script has already been regenerated!", EventTypes.error);
                                                    status = false;
                                                }
                                            }
                                            else
                                            {
                                                myLogs.addLogEntry("Downgrade procedure impossible - Unable to check base script regeneration!", EventTypes.error);
                                                status = false;
                                            }
                                        }

                                        //We now have a consistent APR script and a consistent base script - now we can proceed to the downgrade
                                        if (status)
                                        {
                                            try
                                            {
                                                // Rebuilds the database from the trimmed script; any
                                                // exception is logged and routed to downgradeFailed
                                                // like the earlier failures.
                                                restoreDatabaseFromModifiedScript(false, false);
                                            }
                                            catch (Exception ex)
                                            {
                                                myLogs.addLogEntry("Unable to downgrade database! - " + PlatinumTools.getEntireExceptionMessage(ex), EventTypes.error);
                                                downgradeFailed();
                                            }
                                        }
                                        else
                                        {
                                            downgradeFailed();
                                        }
                                    }
                                    else
                                        throw new ShutdownException();
                                });
                                // After the window is handed to the manager, connect continues and
                                // returns below without waiting for the callback's outcome.
                                PopupWindowsManager.Instance.displayWindow(myWindow);
                            }

                            else //Database needs an upgrade
                            {
                                myLogs.addLogEntry("Upgrading database from version " + myCurrentVersion + " to " + requiredVersion, EventTypes.information);
                                try
                                {
                                    // Applies the migration steps from the stored version up to
                                    // requiredVersion; any exception is treated as a corrupted
                                    // script.
                                    updateDatabaseVersion(myCurrentVersion, requiredVersion);
                                }
                                catch (Exception ex)
                                {
                                    myLogs.addLogEntry("Unable to upgrade database - script file is corrupted! - Recreating database and script file" + PlatinumTools.getEntireExceptionMessage(ex), EventTypes.error);
                                    // Fallback rebuild with its first flag set to true; if this
                                    // also throws, the error is only logged and connect still
                                    // returns normally.
                                    try
                                    {
                                        //Recreate the script and the database
                                        restoreDatabaseFromModifiedScript(true, false);
                                    }
                                    catch (Exception ex2)
                                    {
                                        //No failure management available here since nothing works anyway
                                        myLogs.addLogEntry(PlatinumTools.getEntireExceptionMessage(ex2), EventTypes.error);
                                    }
                                }
                            }
                            // Returning here skips the read below, so after an upgrade or a
                            // requested downgrade myCurrentVersion still holds the value read
                            // before migrating.
                            return;
                        }
                    }

                    // Reached when no version check was requested or the console is a slave; the
                    // version is read without being compared or migrated.
                    myCurrentVersion = getDatabaseVersion();
                }
            }
        }
	}
}
