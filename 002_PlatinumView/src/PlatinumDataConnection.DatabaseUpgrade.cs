/*
 * Rebuilds and upgrades a PostgreSQL database from a base SQL script and an XML file whose version
 * elements each hold the SQL for one version. restoreDatabaseFromModifiedScript first rehearses
 * the full upgrade on a scratch database named testdatabase and then repeats it on the configured
 * database: restoreDatabaseToInitialRevision, updateDatabaseVersion, then
 * runAutomaticSequenceIDTest. When the rehearsal rejects the script, the XML file is set aside and
 * regenerated, and pg_dump can optionally rewrite the base script from the live data. The methods
 * share myConnection, which is closed and reopened with different connection strings, along with
 * the xmlDoc field, myCurrentVersion and the isUsingTestDatabase flag. That flag must be set
 * before a rebuild, because it decides whether the live database is dropped and which events fire.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Npgsql;
using System.IO;
using System.Xml;
using System.Windows.Controls;
using System.Xml.Linq;

namespace PlatinumView
{


	public partial class PlatinumDataConnection: IDisposable
	{
		/// <summary>
		/// Quotes a database identifier so that it can be safely used in a query
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		private static string quoteIdentifier(string name)
		{
			// Wraps the name in double quotes and doubles any quote inside it, so my"db becomes
			// "my""db". A null name becomes the empty quoted identifier "".
			return "\"" + (name ?? string.Empty).Replace("\"", "\"\"") + "\"";
		}

		/// <summary>
		/// Updates the database according to the currently registered queries
		/// </summary>
		/// <exception cref="InvalidDBScriptException"></exception>
		private void runCurrentVersionRegisteredQueries()
		{
			// Works in two passes over the XML file. The first makes sure a version element with
			// id equal to myCurrentVersion exists, and appends and saves an empty one if not. The
			// second runs that element's text as SQL, on non-slave consoles only. Example: with
			// myCurrentVersion 5 and a file holding ids 2 to 4, an empty id="5" element is
			// appended and no SQL runs.
			string VersionString = "version";
			string VersionIDString = "id";

			try
			{
				xmlDoc = new XmlDocument();
				// Replaces the shared xmlDoc field. A missing or unparsable file fails here and
				// leaves through the catch below as InvalidDBScriptException.
				xmlDoc.Load(myAPRScriptPath);
				XmlNodeList versionElementCollection = xmlDoc.GetElementsByTagName(VersionString);
				bool foundVersionTag = false;
				foreach (XmlNode item in versionElementCollection)
				{
					foreach (XmlAttribute item2 in item.Attributes)
					{
						// The comparison is an exact string match against the decimal form of
						// myCurrentVersion, so an attribute such as " 5" with a space does not
						// match.
						if (item2.Name.Equals(VersionIDString)
							&& item2.InnerXml.Equals(myCurrentVersion.ToString()))
						{
							foundVersionTag = true;
							break;
						}
					}
					if (foundVersionTag)
						break;
				}
				// The new element goes at the end of the root and is saved at once, because the
				// second pass reloads the file from disk rather than reusing this document.
				if (!foundVersionTag)
				{
					XmlElement versionElement = xmlDoc.CreateElement(VersionString);
					XmlAttribute versionIDAttribute = xmlDoc.CreateAttribute(VersionIDString);
					versionIDAttribute.Value = myCurrentVersion.ToString();
					versionElement.Attributes.Append(versionIDAttribute);
					XmlElement root;
					root = xmlDoc.DocumentElement;
					root.AppendChild(versionElement);
					PlatinumTools.saveXML(xmlDoc, myAPRScriptPath);
				}
			}
			catch (Exception e)
			{
				// Every first-pass failure, including file write errors from saveXML, becomes
				// InvalidDBScriptException, which restoreDatabaseFromModifiedScript treats as a
				// corrupt script.
				myLogs.addLogEntry("Malformed database script file found! - " + PlatinumTools.getEntireExceptionMessage(e), EventTypes.error);
				throw new InvalidDBScriptException("Malformed database script file!");
			}

			// Slave consoles only make sure the version element exists; they never execute its
			// SQL.
			if (myApp.settings.multiconsoleMode != PlatinumIDs.MulticlientsModes.SlaveConsole)
			{
				try
				{
					xmlDoc = new XmlDocument();
					xmlDoc.Load(myAPRScriptPath);
					bool foundVersionTag = false;
					XmlNodeList versionElementCollection = xmlDoc.GetElementsByTagName(VersionString);
					foreach (XmlNode item in versionElementCollection)
					{
						foreach (XmlAttribute item2 in item.Attributes)
						{
							if (item2.Name.Equals(VersionIDString)
								&& item2.InnerXml.Equals(myCurrentVersion.ToString()))
							{
								string query;

								// InnerText joins all text under the element, so its whole body is
								// the query. An empty body is skipped, and the search goes on to
								// later elements with the same id.
								query = item.InnerText;
								if (!string.IsNullOrEmpty(query))
								{
									using (NpgsqlCommand insertQuery = new NpgsqlCommand(query, myConnection))
									{
										// The whole body is sent as one command. The break inside
										// the using block ends the attribute loop, and the flag
										// then ends the element loop, so only the first non-empty
										// match runs.
										getExecuteNonQuery(insertQuery);
										foundVersionTag = true;
										break;
									}
								}
							}
						}
						if (foundVersionTag)
							break;
					}
				}
				catch (Exception e)
				{
					// Any SQL or load failure in this pass is reported as bad script content, and
					// the same exception type is thrown as in the first pass.
					myLogs.addLogEntry("Incorrect database script content found! - " + PlatinumTools.getEntireExceptionMessage(e), EventTypes.error);
					throw new InvalidDBScriptException("Incorrect database script content!");
				}
			}
		}

		/// <summary>
		/// Return the required database version
		/// </summary>
		/// <returns></returns>
		public static string getDatabaseNeededVersion()
		{
			// Concatenating with an empty string turns the static requiredVersion into its text
			// form.
			return requiredVersion + "";
		}

		/// <summary>
		/// Returns the current database version
		/// </summary>
		/// <returns></returns>
		public int getDatabaseVersion()
		{
			// Stays 0 when the status check skips the query or when the VERSION table has no rows.
			int mustReturn = 0;
			// A null status counts as available; only a status that converts to false skips the
			// query.
			if (myApp.getDatabaseStatus() == null
				|| Convert.ToBoolean(myApp.getDatabaseStatus()))
			{
				using (NpgsqlCommand getVersionQuery = new NpgsqlCommand("SELECT * FROM VERSION"
					, myConnection))
				{
					NpgsqlDataReader DbReader = getExecuteReader(getVersionQuery);
					// When VERSION has several rows, each one overwrites mustReturn, so the value
					// from the last row read is returned.
					while (DbReader.Read())
					{
						mustReturn = Convert.ToInt32(DbReader.GetValue(DbReader.GetOrdinal("idversion")));
					}
					DbReader.Close();
				}
			}

			// The event is chosen by isUsingTestDatabase so listeners can tell the scratch copy's
			// version from the live one's. It fires even when the query was skipped and the value
			// is 0.
			if (isUsingTestDatabase)
			{
				if (CurrentTestDatabaseVersion != null)
					CurrentTestDatabaseVersion(this, new IntEventArgs(mustReturn));
			}
			else
			{
				if (CurrentDatabaseVersion != null)
					CurrentDatabaseVersion(this, new IntEventArgs(mustReturn));
			}

			return mustReturn;
		}

		#region Database upgrade methods

		/// <summary>
		/// Upgrades the database from its current revision to the one that is required by the script modified by client actions
		/// </summary>
		/// <param name="withRecreationOption">if the process needs to recreate the script file in case it is corrupted</param>
		/// <param name="testOnly">if this operation is only a test</param>
		public void restoreDatabaseFromModifiedScript(bool withRecreationOption, bool testOnly)
		{
			// On slave consoles the whole method does nothing: no events fire and no exception is
			// thrown.
			if (myApp.settings.multiconsoleMode != PlatinumIDs.MulticlientsModes.SlaveConsole)
			{
				if (!testOnly)
					myLogs.addLogEntry("Running database update from modified script", EventTypes.information);

				try
				{
					// The scratch database is created here and dropped at the end of both the
					// success path and the InvalidDBScriptException path.
					string databaseName = "testdatabase";

					// Clears any copy left by an earlier interrupted run. It runs on the current
					// connection, which cannot be connected to testdatabase itself, since
					// PostgreSQL refuses to drop the database in use.
					String DbScriptQuery = "DROP DATABASE IF EXISTS " + databaseName + ";";
					using (NpgsqlCommand getCreateDatabaseScript = new NpgsqlCommand(DbScriptQuery, myConnection))
					{
						getExecuteNonQuery(getCreateDatabaseScript);
					}
					if (TestDatabaseDropped != null)
						TestDatabaseDropped(this, new EventArgs());

					DbScriptQuery = "CREATE DATABASE " + databaseName + " WITH OWNER = "
						+ quoteIdentifier(myApp.settings.DBLogin) + " ENCODING = 'UTF8' CONNECTION LIMIT = -1;";
					using (NpgsqlCommand getCreateDatabaseScript = new NpgsqlCommand(DbScriptQuery, myConnection))
					{
						getExecuteNonQuery(getCreateDatabaseScript);
					}
					// Reconnects into the scratch database. Pooling=false makes closing end the
					// server session, so no pooled session is left that would block the later DROP
					// DATABASE.
					closeDBConnexion();
					string connectionString = "Pooling=false;" +
						"Server=" + myApp.settings.DBServerIP +
						";Port=" + myApp.settings.DBPort +
						";Database=" + databaseName +
						";User Id=" + myApp.settings.DBLogin +
						";Password=" + myApp.settings.DBPassword + ";" +
						"CommandTimeout=60;";
					openDBConnexion(connectionString);
					try
					{
						// Errors are ignored, for example when the server already provides
						// plpgsql.
						using (NpgsqlCommand setLanguageQuery = new NpgsqlCommand("create language plpgsql", myConnection))
						{
							getExecuteNonQuery(setLanguageQuery);
						}
					}
					catch (Exception) { }

					// Must be set before restoreDatabaseToInitialRevision, so that method skips
					// dropping and recreating the configured database and runs the base script on
					// the scratch connection. It also routes the events to their test variants.
					isUsingTestDatabase = true;
					// A script newer than requiredVersion aborts the rehearsal; an equal or older
					// one goes on. Example: a last version id of 12 with requiredVersion 11
					// throws, and the InvalidDBScriptException handler below takes over.
					int scriptVersion = getScriptVersion();
					if (scriptVersion > requiredVersion)
					{
						throw new InvalidDBScriptException("Script file revision is too recent!");
					}

					// A full rehearsal of the base script, the current version's registered
					// queries, the stepwise upgrade and a sequence test without correction. Any
					// failure here reaches a catch block before the configured database is
					// touched.
					restoreDatabaseToInitialRevision();
					updateDatabaseVersion(myCurrentVersion, requiredVersion);
					runAutomaticSequenceIDTest(false);

					if (!testOnly)
						myLogs.addLogEntry("Upgrade procedure was succesfull on test database - Going on with Platinum database ", EventTypes.information);
					else if (ScriptTestSucceeded != null)
						ScriptTestSucceeded(this, new BoolEventArgs(true));
					// Moves back to the configured database. The flag is cleared only after
					// reconnecting, so events from here on are reported as live.
					closeDBConnexion();

					connectionString = "Pooling=false;" +
						"Server=" + myApp.settings.DBServerIP +
						";Port=" + myApp.settings.DBPort +
						";Database=" + myApp.settings.DBName +
						";User Id=" + myApp.settings.DBLogin +
						";Password=" + myApp.settings.DBPassword + ";" +
						"CommandTimeout=60;";
					openDBConnexion(connectionString);
					isUsingTestDatabase = false;
					// Test-only runs leave the configured database untouched. Otherwise it is
					// dropped, rebuilt and upgraded the same way as the scratch copy.
					if (!testOnly)
					{
						restoreDatabaseToInitialRevision();
						myLogs.addLogEntry("Upgrading database from version " + myCurrentVersion + " to " + requiredVersion, EventTypes.information);
						updateDatabaseVersion(myCurrentVersion, requiredVersion);
					}

					// restoreDatabaseToInitialRevision ends connected to the configured database,
					// so the scratch database is no longer in use and can be dropped.
					DbScriptQuery = "DROP DATABASE " + databaseName + ";";
					using (NpgsqlCommand getCreateDatabaseScript = new NpgsqlCommand(DbScriptQuery, myConnection))
					{
						getExecuteNonQuery(getCreateDatabaseScript);
					}
					if (TestDatabaseDropped != null)
						TestDatabaseDropped(this, new EventArgs());

					if (!testOnly)
						myLogs.addLogEntry("Database succesfully restored from script!", EventTypes.information);
				}
				catch (InvalidDBScriptException e)
				{
					// Reached when the script is rejected during the rehearsal or the live
					// rebuild. The connection is moved back to the configured database and
					// myCurrentVersion is read again before a recovery is chosen.
					if (!testOnly)
						myLogs.addLogEntry("Unable to restore database from script file! Isolating corrupted script file now... - "
							+ PlatinumTools.getEntireExceptionMessage(e), EventTypes.error);

					closeDBConnexion();
					string connectionString = "Pooling=false;" +
						"Server=" + myApp.settings.DBServerIP +
						";Port=" + myApp.settings.DBPort +
						";Database=" + myApp.settings.DBName +
						";User Id=" + myApp.settings.DBLogin +
						";Password=" + myApp.settings.DBPassword + ";" +
						"CommandTimeout=60;";
					openDBConnexion(connectionString);
					isUsingTestDatabase = false;
					// Because the flag was cleared first, this read fires CurrentDatabaseVersion
					// and not the test variant.
					myCurrentVersion = getDatabaseVersion();
					// Test-only runs just report failure; no file is changed.
					if (testOnly)
					{
						if (ScriptTestSucceeded != null)
							ScriptTestSucceeded(this, new BoolEventArgs(false));
					}
					else if (withRecreationOption)
					{
						try
						{
							// automatically regenerate the original script (if version is compatible), then reset the revision number, and finally retry restoration !
							if (myCurrentVersion < requiredVersion)
							{
								// update from version forwards
								isolateDBScriptFile(true);
								// By now the XML file holds only empty version elements, so the
								// upgrade from the current to the required version runs on the
								// kept data without the rejected queries.
								myLogs.addLogEntry("Upgrading database from version " + myCurrentVersion + " to " + requiredVersion, EventTypes.information);
								updateDatabaseVersion(myCurrentVersion, requiredVersion);
								// With correction on, any sequence that lags behind its table's
								// highest id is moved forward before the test.
								runAutomaticSequenceIDTest(true);
							}
							else if (myCurrentVersion == requiredVersion)
							{
								// reset revision
								isolateDBScriptFile(true);
								runAutomaticSequenceIDTest(true);
							}
							else
							{
								// The database is newer than this build needs, so its content is
								// reset instead of being downgraded.
								myLogs.addLogEntry("Platinum View cannot use a more recent database cluster backup - Current cluster : "
									+ myCurrentVersion + " ; Needed cluster : " + requiredVersion + ". Resetting database content! Please check corrupted script files for manual correction...", EventTypes.information);
								resetDatabaseContent();
							}
						}
						catch (Exception)
						{
							// Any recovery failure is reported as a failed recreation and turned
							// into DBException. This path leaves without dropping the scratch
							// database.
							if (ModifiedScriptRecreationSucceeded != null)
								ModifiedScriptRecreationSucceeded(this, new BoolEventArgs(false));
							throw new DBException("Unable to recreate scripts : current database is in UNSTABLE STATE!");
						}
					}

					// Removes the scratch database even after a failed rehearsal.
					String DbScriptQuery = "DROP DATABASE IF EXISTS testdatabase;";
					using (NpgsqlCommand getCreateDatabaseScript = new NpgsqlCommand(DbScriptQuery, myConnection))
					{
						getExecuteNonQuery(getCreateDatabaseScript);
					}
					if (TestDatabaseDropped != null)
						TestDatabaseDropped(this, new EventArgs());

					// Callers that are not test-only always get a DBException here, even after a
					// successful recovery, so they learn the script was replaced. Test-only runs
					// return normally.
					if (!testOnly)
					{
						if (withRecreationOption)
							throw new DBException("Script file was currupted. A backup has been done, and it has been recreated.");
						else
							throw new DBException("Script file was currupted. Unable to restore database.");
					}
				}
				catch (Exception e)
				{
					// Handles every other failure in the try block, such as SQL or connection
					// errors. An exception thrown inside the InvalidDBScriptException handler does
					// not come here. Test-only runs swallow it and report false; other runs log it
					// and throw DBException.
					if (testOnly)
					{
						if (ScriptTestSucceeded != null)
							ScriptTestSucceeded(this, new BoolEventArgs(false));
					}
					else
					{
						myLogs.addLogEntry("Unable to restore database from script file! - "
							+ PlatinumTools.getEntireExceptionMessage(e), EventTypes.error);

						throw new DBException("Unable to restore database from script file.");
					}
				}
			}
		}

		#endregion

		/// <summary>
		/// Gets the current script file name and version
		/// </summary>
		/// <returns></returns>
		private int getScriptVersion()
		{
			// Returns the id of the last version element, in document order, that carries an id
			// attribute, not the largest id. For ids 2, 3, 5, 4 it returns 4, and with no elements
			// it returns 0.
			string VersionString = "version";
			string VersionIDString = "id";

			int version = 0;

			try
			{
				XmlDocument xmlDoc = new XmlDocument();
				xmlDoc.Load(myAPRScriptPath);
				XmlNodeList versionElementCollection = xmlDoc.GetElementsByTagName(VersionString);
				foreach (XmlNode DtbUMenuElement in versionElementCollection)
				{
					foreach (XmlAttribute att in DtbUMenuElement.Attributes)
					{
						if (att.Name.Equals(VersionIDString))
						{
							// A non-numeric id throws FormatException, which the catch below
							// reports as a malformed script.
							version = Convert.ToInt32(att.InnerXml);
						}
					}
				}
				if (CurrentScriptVersion != null)
					CurrentScriptVersion(this, new IntEventArgs(version));
			}
			catch (Exception e)
			{
				myLogs.addLogEntry("Malformed database script file found! - " + PlatinumTools.getEntireExceptionMessage(e), EventTypes.error);

				// Failure is reported on the event that matches the database in use, then rethrown
				// as InvalidDBScriptException.
				if (!isUsingTestDatabase)
				{
					if (UpdateScriptSuccessfulOnDatabase != null)
						UpdateScriptSuccessfulOnDatabase(this, new BoolEventArgs(false));
				}
				else
				{
					if (UpdateScriptSuccessfulOnTestDatabase != null)
						UpdateScriptSuccessfulOnTestDatabase(this, new BoolEventArgs(false));
				}
				throw new InvalidDBScriptException("Malformed database script file!");
			}

			return version;
		}

		/// <summary>
		/// Creates a new modified script AFTER isolating the previous one
		/// </summary>
		private void createEmptyModifiedScript()
		{
			// Overwrites the file with a bare root, then appends one empty version element per id
			// from 2 to requiredVersion. requiredVersion 4 gives ids 2, 3 and 4, and a value below
			// 2 leaves only the root.
			PlatinumTools.writeAllText(myAPRScriptPath, "<DatabaseUpdates></DatabaseUpdates>");
			// Reloading replaces the shared xmlDoc field with the new document.
			xmlDoc = new XmlDocument();
			xmlDoc.Load(myAPRScriptPath);
			string VersionString = "version";
			string VersionIDString = "id";
			for (int z = 2; z <= requiredVersion; z++)
			{
				XmlElement versionElement = xmlDoc.CreateElement(VersionString);
				XmlAttribute versionIDAttribute = xmlDoc.CreateAttribute(VersionIDString);
				versionIDAttribute.Value = z.ToString();
				versionElement.Attributes.Append(versionIDAttribute);
				XmlElement root;
				root = xmlDoc.DocumentElement;
				root.AppendChild(versionElement);
			}
			PlatinumTools.saveXML(xmlDoc, myAPRScriptPath);
		}

		/// <summary>
		/// Renames the script file and creates a new one, creates a new empty modified script
		/// </summary>
		/// <param name="generateNewOriginalScriptFile">if the original script file has to be recreated</param>
		private void isolateDBScriptFile(bool generateNewOriginalScriptFile)
		{
			try
			{
				// The existing file is renamed into rootPath with a suffix built from
				// non-zero-padded date and time parts. If a file with that minute's name already
				// exists, the old file is not moved and createEmptyModifiedScript overwrites it in
				// place.
				if (File.Exists(myAPRScriptPath))
				{
					FileInfo fileinf = new FileInfo(myAPRScriptPath);
					DateTime now = DateTime.Now;
					string dateString = now.Day + "_" + now.Month + "_" + now.Year + "_" + now.Hour + "h" + now.Minute;
					string moveScriptPath = rootPath + "\\PlatinumAPRDataScript_" + dateString + ".sql";
					if (!File.Exists(moveScriptPath))
						PlatinumTools.moveFileTo(fileinf, moveScriptPath);
				}
				createEmptyModifiedScript();
				if (ModifiedScriptRecreationSucceeded != null)
					ModifiedScriptRecreationSucceeded(this, new BoolEventArgs(true));
			}
			catch (Exception)
			{
				if (ModifiedScriptRecreationSucceeded != null)
					ModifiedScriptRecreationSucceeded(this, new BoolEventArgs(false));
				// Rethrows the original exception after reporting failure. In
				// restoreDatabaseFromModifiedScript it lands in the recovery catch and becomes
				// DBException.
				throw;
			}

			// recreate the original script file from the database
			if (generateNewOriginalScriptFile)
			{
				// A missing pg_dump.exe is only logged and reported as false. No exception is
				// thrown, so the caller's recovery goes on.
				if (!File.Exists(rootPath + "\\pgsql\\bin\\pg_dump.exe"))
				{
					myLogs.addLogEntry("Unable to find pg_dump.exe in : " + rootPath + "\\pgsql\\bin directory", EventTypes.error);
					if (OriginalScriptRecreationSucceeded != null)
						OriginalScriptRecreationSucceeded(this, new BoolEventArgs(false));
				}
				else
				{
					try
					{
						string moveOrigScriptPath = rootPath + "\\PlatinumDataScript_original.sql";
						// A copy of the base script is kept only the first time. Later runs keep
						// that copy and still delete the current script before dumping.
						if (!File.Exists(moveOrigScriptPath))
						{
							FileInfo fileInf = new FileInfo(myScriptPath);
							PlatinumTools.copyFileTo(fileInf, moveOrigScriptPath, false);
						}
						if (File.Exists(myScriptPath))
							PlatinumTools.deleteFile(myScriptPath);
						PlatinumTools.writeAllText(rootPath + "\\tempBatch.cmd", "\"" + rootPath + "\\pgsql\\bin\\pg_dump.exe\" -U postgres -h 127.0.0.1 --column-inserts \""
							+ (myApp.settings.DBName ?? string.Empty).Replace("\"", string.Empty) + "\" > \"" + rootPath + "\\PlatinumDataScript.sql\"");
						System.Diagnostics.ProcessStartInfo procInfo = new System.Diagnostics.ProcessStartInfo();
						procInfo.FileName = "tempBatch.cmd";
						// The relative FileName is resolved against myApp.rootDirectory, while the
						// batch file was written under rootPath, so both must name the same
						// folder.
						procInfo.WorkingDirectory = myApp.rootDirectory;
						// The process is not waited for. Success is logged and reported once it
						// starts, and tempBatchDelete removes the batch file when it exits.
						System.Diagnostics.Process proc = System.Diagnostics.Process.Start(procInfo);
						proc.EnableRaisingEvents = true;
						proc.Exited += new EventHandler(tempBatchDelete);
						myLogs.addLogEntry("Original script file succesfully recreated!", EventTypes.information);

						if (OriginalScriptRecreationSucceeded != null)
							OriginalScriptRecreationSucceeded(this, new BoolEventArgs(true));
					}
					catch (Exception e)
					{
						myLogs.addLogEntry("unable to recreate original script file! - " + PlatinumTools.getEntireExceptionMessage(e), EventTypes.error);
						if (OriginalScriptRecreationSucceeded != null)
							OriginalScriptRecreationSucceeded(this, new BoolEventArgs(false));
					}
				}
			}
		}

		/// <summary>
		/// returns the database connection
		/// </summary>
		/// <returns></returns>
		public NpgsqlConnection getConnection()
		{
			return myConnection;
		}

		/// <summary>
		/// Deletes the temporary batch file when the database update is over
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void tempBatchDelete(object sender, EventArgs e)
		{
			// delete batch script file
			if (File.Exists(rootPath + "\\tempBatch.cmd"))
				PlatinumTools.deleteFile(rootPath + "\\tempBatch.cmd");
		}

		/// <summary>
		/// Runs the automatic SEQUENCE ID test
		/// </summary>
		/// <param name="applySequenceCorrection">if the sequences need to be re-set to their safe values or not</param>
		/// <returns></returns>
		public void runAutomaticSequenceIDTest(bool applySequenceCorrection)
		{
			// Current values of the four sequences are saved so they can be put back after the
			// test inserts, whether the test passes or fails.
			int origProcedureSequenceID = getOriginalSequenceValue("procedure_sequence");
			int origProtocolSequenceID = getOriginalSequenceValue("protocol_sequence");
			int origSettingSequenceID = getOriginalSequenceValue("setting_sequence");
			int origTableSettingSequenceID = getOriginalSequenceValue("table_setting_sequence");

			// -1 stands for an empty table: max() yields NULL, whose text form is empty, so the
			// value is left alone. An empty protocol table gives -1.
			int maxProtocolID = -1;
			using (NpgsqlCommand protocolMaxIDQuery = new NpgsqlCommand("select max(idprotocol) from protocol;", myConnection))
			{
				NpgsqlDataReader protocolReader = getExecuteReader(protocolMaxIDQuery);
				protocolReader.Read();
				string value = protocolReader.GetValue(0).ToString();
				protocolReader.Close();
				if (!string.IsNullOrEmpty(value))
					maxProtocolID = Convert.ToInt32(value);
			}

			int maxProcedureID = -1;
			using (NpgsqlCommand procedureMaxIDQuery = new NpgsqlCommand("select max(idprocedure) from procedure;", myConnection))
			{
				NpgsqlDataReader procedureReader = getExecuteReader(procedureMaxIDQuery);
				procedureReader.Read();
				string value = procedureReader.GetValue(0).ToString();
				procedureReader.Close();
				if (!string.IsNullOrEmpty(value))
					maxProcedureID = Convert.ToInt32(value);
			}

			int maxSettingID = -1;
			using (NpgsqlCommand settingMaxIDQuery = new NpgsqlCommand("select max(idsetting) from setting;", myConnection))
			{
				NpgsqlDataReader settingReader = getExecuteReader(settingMaxIDQuery);
				settingReader.Read();
				string value = settingReader.GetValue(0).ToString();
				settingReader.Close();
				if (!string.IsNullOrEmpty(value))
					maxSettingID = Convert.ToInt32(value);
			}

			int maxTableSettingID = -1;
			using (NpgsqlCommand tableSettingMaxIDQuery = new NpgsqlCommand("select max(idtablesetting) from table_setting;", myConnection))
			{
				NpgsqlDataReader tableSettingReader = getExecuteReader(tableSettingMaxIDQuery);
				tableSettingReader.Read();
				string value = tableSettingReader.GetValue(0).ToString();
				tableSettingReader.Close();
				if (!string.IsNullOrEmpty(value))
					maxTableSettingID = Convert.ToInt32(value);
			}

			try
			{
				// Correction moves a sequence to one past its table's highest id when that id
				// exceeds the stored value. Example: max 40 with sequence 35 becomes 41. An equal
				// value is not corrected here.
				if (applySequenceCorrection)
				{
					if (maxProtocolID > origProtocolSequenceID)
					{
						myLogs.addLogEntry("Protocol sequence ID correction : from " + origProtocolSequenceID + " to " + (maxProtocolID + 1), EventTypes.error);
						origProtocolSequenceID = (maxProtocolID + 1);
						setSequenceValue("protocol_sequence", origProtocolSequenceID);
					}

					if (maxProcedureID > origProcedureSequenceID)
					{
						myLogs.addLogEntry("Procedure sequence ID correction : from " + origProcedureSequenceID + " to " + (maxProcedureID + 1), EventTypes.error);
						origProcedureSequenceID = (maxProcedureID + 1);
						setSequenceValue("procedure_sequence", origProcedureSequenceID);
					}

					if (maxSettingID > origSettingSequenceID)
					{
						myLogs.addLogEntry("Setting sequence ID correction : from " + origSettingSequenceID + " to " + (maxSettingID + 1), EventTypes.error);
						origSettingSequenceID = (maxSettingID + 1);
						setSequenceValue("setting_sequence", origSettingSequenceID);
					}

					if (maxTableSettingID > origTableSettingSequenceID)
					{
						myLogs.addLogEntry("Table APR sequence ID correction : from " + origTableSettingSequenceID + " to " + (maxTableSettingID + 1), EventTypes.error);
						origTableSettingSequenceID = (maxTableSettingID + 1);
						setSequenceValue("table_setting_sequence", origTableSettingSequenceID);
					}
				}

				// register new protocol and new procedure now
				isRunningIDTest = true;
				// The test rows are written inside a transaction that is rolled back below, so
				// they never persist. Sequence increments in PostgreSQL survive a rollback, which
				// is why the saved values are set back explicitly afterwards.
				startTransaction();

				// create the APRs
				TableConfiguration configuration = new TableConfiguration();
				// The field values only need to be accepted by saveTableAPR; the test checks the
				// ids generated, not the content.
				configuration.column = 0;
				configuration.directMode = false;
				configuration.englishName = "ghgjh";
				configuration.focal = 1;
				configuration.id = "1";
				configuration.isPositionVisible = true;
				configuration.lifterValue = 0;
				configuration.longitudinalCollimator = 0;
				configuration.panelHF = 0;
				configuration.panelIO = 0;
				configuration.resourceIcon = "ghjgjh";
				configuration.sid = 0;
				configuration.tiltingValue = 0;
				configuration.transversalCollimator = 0;
				configuration.tube = 0;
				saveTableAPR(configuration, false);
				using (NpgsqlCommand testTableSettingQuery = new NpgsqlCommand("select fk_idtablemode, fk_geneid, fk_idimager from IMAGER_EXAMS limit 1;", myConnection))
				{
					// Takes its context ids from an existing IMAGER_EXAMS row. When that table is
					// empty, GetValue fails and the whole test fails.
					NpgsqlDataReader testTableSettingReader = getExecuteReader(testTableSettingQuery);
					testTableSettingReader.Read();
					string tableModeID = testTableSettingReader.GetValue(0).ToString();
					string geneID = testTableSettingReader.GetValue(1).ToString();
					string imagerID = testTableSettingReader.GetValue(2).ToString();
					testTableSettingReader.Close();
					using (NpgsqlCommand getTableSettingQuery = new NpgsqlCommand("select idtablesetting from table_setting limit 1;", myConnection))
					{
						NpgsqlDataReader tableSettingReader = getExecuteReader(getTableSettingQuery);
						tableSettingReader.Read();
						// Takes an idtablesetting from table_setting, which now includes the row
						// just saved, and has each of the four APRs below refer to it.
						int tableSettingID = Convert.ToInt32(tableSettingReader.GetValue(0).ToString());
						tableSettingReader.Close();

						APRProtocol protocol = new APRProtocol();
						protocol.bodyPartIdBelongsTo = "SPINE";
						protocol.englishName = "test";
						protocol.id = 0;
						protocol.laterality = "U";
						// geneID must convert to a byte, 0 to 255, and the mode and imager lookups
						// receive the raw text from the row.
						protocol.examContext = new ImagerExamID(
							new WorkstationID(Convert.ToByte(geneID), PlatinumIDs.PlatinumModes.getMode(tableModeID)),
							PlatinumIDs.PlatinumImagers.getImager(imagerID));
						protocol.settings = new HashSet<APR>();
						for (int i = 0; i < 4; i++)
						{
							APR newAPR = new APR();
							newAPR.ABS = "OFF";
							newAPR.centerAECEnabled = true;
							newAPR.collimatorAutomaticMode = true;
							newAPR.collimatorFilter = "1";
							newAPR.collimatorIrisAperture = "41";
							newAPR.collimatorXAperture = 10;
							newAPR.collimatorYAperture = 10;
							newAPR.curveABS = "0";
							newAPR.curveRAD = "1";
							newAPR.doseLevel = "1";
							newAPR.exposureTechnique = "AEC_ODMA";
							newAPR.filmScreen = "FS_1";
							newAPR.fKv = 10;
							newAPR.fMa = 10;
							newAPR.focalSpot = "LARGE";
							newAPR.gridPresence = true;
							newAPR.kV = 10;
							newAPR.leftAECEnabled = true;
							newAPR.mA = 10;
							newAPR.mag = "Nominal";
							newAPR.mas = 10;
							newAPR.mode = "CONT";
							newAPR.ms = 10;
							newAPR.opacityDensity = 0;
							newAPR.patientPosition = "HFS";
							newAPR.patientPositionDetails = "cbvbcbvvb";
							newAPR.patientType = "BABY";
							newAPR.PPS = 10;
							newAPR.rightAECEnabled = true;
							newAPR.tableAPRid = tableSettingID + "";
							newAPR.viewPosition = "AP";
							protocol.settings.Add(newAPR);
						}

						addProtocol(protocol, false);
					}
				}

				// Without ORDER BY, limit 1 returns whichever protocol row the server yields
				// first. That protocol is attached to a test procedure to exercise the procedure
				// sequence.
				using (NpgsqlCommand getRecentProtocolIDQuery = new NpgsqlCommand("select idprotocol from protocol limit 1", myConnection))
				{
					NpgsqlDataReader recentProtocolIDReader = getExecuteReader(getRecentProtocolIDQuery);
					recentProtocolIDReader.Read();
					int recentProtocolID = Convert.ToInt32(recentProtocolIDReader.GetValue(0).ToString());
					recentProtocolIDReader.Close();
					Protocol recentProtocol = getProtocolByID(recentProtocolID);
					Protocols recentProtocols = new Protocols();
					recentProtocols.Add(recentProtocol);

					ToEnterProcedure proc = new ToEnterProcedure();
					proc.associatedProtocols = recentProtocols;
					proc.bodyPart = "SPINE";
					proc.englishName = "hgjhgjh";
					proc.feetToHead = true;
					proc.stitchingContext = null;

					addProc(proc, false);
				}

				// verify setting sequence correction
				int correctProcedureSequenceID = getNextSequenceValue("procedure_sequence");
				int correctProtocolSequenceID = getNextSequenceValue("protocol_sequence");
				int correctSettingSequenceID = getNextSequenceValue("setting_sequence");
				int correctTableSettingSequenceID = getNextSequenceValue("table_setting_sequence");
				if (maxProtocolID >= correctProtocolSequenceID)
					throw new Exception("Wrong protocol sequence ID detected : next value (" + correctProtocolSequenceID + ") lower than max registered value(" + maxProtocolID + ")");
				if (maxProcedureID >= correctProcedureSequenceID)
					throw new Exception("Wrong Procedure sequence ID detected : next value (" + correctProcedureSequenceID + ") lower than max registered value(" + maxProcedureID + ")");
				if (maxSettingID >= correctSettingSequenceID)
					throw new Exception("Wrong Setting sequence ID detected : next value (" + correctSettingSequenceID + ") lower than max registered value(" + maxSettingID + ")");
				if (maxTableSettingID >= correctTableSettingSequenceID)
					throw new Exception("Wrong TableAPR sequence ID detected : next value (" + correctTableSettingSequenceID + ") lower than max registered value(" + maxTableSettingID + ")");
				// Rolls back the test rows, then puts each sequence back to its saved or corrected
				// value, since the nextval calls above advanced them.
				rollbackTransaction();
				setSequenceValue("procedure_sequence", origProcedureSequenceID);
				setSequenceValue("protocol_sequence", origProtocolSequenceID);
				setSequenceValue("setting_sequence", origSettingSequenceID);
				setSequenceValue("table_setting_sequence", origTableSettingSequenceID);
				isRunningIDTest = false;

				// Success is reported only during the scratch-database rehearsal.
				if (isUsingTestDatabase && SequenceTestSucceeded != null)
					SequenceTestSucceeded(this, new BoolEventArgs(true));
			}
			catch (Exception e)
			{
				myLogs.addLogEntry("Unable to complete sequence ID test - " + PlatinumTools.getEntireExceptionMessage(e), EventTypes.error);
				// Runs the same cleanup as on success, then rethrows as InvalidDBScriptException
				// so restoreDatabaseFromModifiedScript treats a failed test as a bad script.
				rollbackTransaction();
				setSequenceValue("procedure_sequence", origProcedureSequenceID);
				setSequenceValue("protocol_sequence", origProtocolSequenceID);
				setSequenceValue("setting_sequence", origSettingSequenceID);
				setSequenceValue("table_setting_sequence", origTableSettingSequenceID);
				isRunningIDTest = false;

				if (isUsingTestDatabase && SequenceTestSucceeded != null)
					SequenceTestSucceeded(this, new BoolEventArgs(false));

				myLogs.addLogEntry("Sequence IDs test failed - " + PlatinumTools.getEntireExceptionMessage(e), EventTypes.error);
				throw new InvalidDBScriptException("Sequence IDs test failed");
			}
		}

		/// <summary>
		/// Upgrades the database from its current revision to the one that is contained in the static script
		/// </summary>
		private void restoreDatabaseToInitialRevision()
		{
			// Does nothing on slave consoles or when the database status converts to false.
			if (myApp.settings.multiconsoleMode != PlatinumIDs.MulticlientsModes.SlaveConsole)
			{
				if (myApp.getDatabaseStatus() == null
					|| Convert.ToBoolean(myApp.getDatabaseStatus()))
				{
					try
					{
						// For the live database only, connects to the postgres maintenance
						// database, because PostgreSQL cannot drop the database a session is
						// connected to.
						if (!isUsingTestDatabase)
						{
							closeDBConnexion();

							string connectionString = "Pooling=false;Server=" + myApp.settings.DBServerIP + ";Port=" + myApp.settings.DBPort + ";Database=postgres;User Id=" + myApp.settings.DBLogin + ";Password=" + myApp.settings.DBPassword + ";CommandTimeout=60;";
							openDBConnexion(connectionString);

							String DbScriptQuery = "DROP DATABASE IF EXISTS " + quoteIdentifier(myApp.settings.DBName) + ";";
							using (NpgsqlCommand getCreateDatabaseScript = new NpgsqlCommand(DbScriptQuery, myConnection))
							{
								// true asks listeners to release their connections before the
								// DROP. false, sent on failure or after CREATE, signals that they
								// may reconnect.
								if (CloseAllConnexions != null)
									CloseAllConnexions(this, new BoolEventArgs(true));

								try
								{
									getExecuteNonQuery(getCreateDatabaseScript);
									if (DatabaseDropped != null)
										DatabaseDropped(this, new EventArgs());
								}
								catch (Exception)
								{
									if (CloseAllConnexions != null)
										CloseAllConnexions(this, new BoolEventArgs(false));
									throw;
								}
							}

							// Recreated empty, with the configured login as owner, then reopened
							// below with that database in the connection string.
							DbScriptQuery = "CREATE DATABASE " + quoteIdentifier(myApp.settings.DBName) + " WITH OWNER = " + quoteIdentifier(myApp.settings.DBLogin) + " ENCODING = 'UTF8' CONNECTION LIMIT = -1;";
							using (NpgsqlCommand getCreateDatabaseScript = new NpgsqlCommand(DbScriptQuery, myConnection))
							{
								getExecuteNonQuery(getCreateDatabaseScript);
							}

							if (CloseAllConnexions != null)
								CloseAllConnexions(this, new BoolEventArgs(false));

							closeDBConnexion();
							connectionString = "Pooling=false;Server=" + myApp.settings.DBServerIP + ";Port=" + myApp.settings.DBPort + ";Database=" + myApp.settings.DBName + ";User Id=" + myApp.settings.DBLogin + ";Password=" + myApp.settings.DBPassword + ";CommandTimeout=60;";
							openDBConnexion(connectionString);
						}

						// Runs the base script on whichever database is connected. During the
						// rehearsal that is already testdatabase.
						executeDatabaseScript(myScriptPath);

						// Reads the version set by the base script, then applies that version's
						// registered queries from the XML file.
						myCurrentVersion = getDatabaseVersion();
						runCurrentVersionRegisteredQueries();
						if (!isUsingTestDatabase)
						{
							myLogs.addLogEntry("Database successfully restored to initial revision.", EventTypes.information);
							if (InitialScriptSuccessfulOnDatabase != null)
								InitialScriptSuccessfulOnDatabase(this, new BoolEventArgs(true));
						}
						else
						{
							if (InitialScriptSuccessfulOnTestDatabase != null)
								InitialScriptSuccessfulOnTestDatabase(this, new BoolEventArgs(true));
						}
					}
					catch (Exception)
					{
						// Reports failure on the event that matches the database in use and
						// rethrows unchanged.
						if (!isUsingTestDatabase)
						{
							if (InitialScriptSuccessfulOnDatabase != null)
								InitialScriptSuccessfulOnDatabase(this, new BoolEventArgs(false));
						}
						else
						{
							if (InitialScriptSuccessfulOnTestDatabase != null)
								InitialScriptSuccessfulOnTestDatabase(this, new BoolEventArgs(false));
						}
						throw;
					}
				}
			}
		}
	}
}
