using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Npgsql;
using System.IO;

namespace PlatinumView
{
    /// <summary>
    /// Interface to be used to communicate with the postgreSQL for all database queries
    /// </summary>
    public partial class PlatinumDataConnection : IDisposable
    {
        /// <summary>
        /// Indicate if a body database line is a comment line
        /// </summary>
        /// <param name="ligne">Body database line</param>
        /// <returns>True if a comment line</returns>
        static private bool isCommentLine(string ligne) 
        {
            // If the command was not empty
            if (!String.IsNullOrEmpty(ligne))
            {
                // If we found coment
                string com = "--";
                // An empty or null line counts as a comment, so blank lines in the script are
                // skipped like real comments.
                if (ligne.Contains(com))
                {
                    // Take only the first part of the line
                    string[] tmpSplited = ligne.Split(new string[] { "--" }, StringSplitOptions.None);
                    // Split on "--" always gives at least two parts once Contains matched. Only
                    // the text before the first marker decides: "  -- note" is a comment, but
                    // "INSERT ...; -- note" is kept as code with its trailing comment.
                    if (tmpSplited != null && tmpSplited.Count() >= 2)
                    {
                        string extractFirstLine = tmpSplited[0];
                        Boolean allWhiteSpace = true;
                        foreach (char c in extractFirstLine)
                        {
                            // Any visible character before the marker makes this a code line, and
                            // the whole line, trailing comment included, is sent to the server.
                            if (!Char.IsWhiteSpace(c))
                            {
                                allWhiteSpace = false;
                            }
                        }

                        // We found a commented line
                        return allWhiteSpace;
                    }

                    // We found a line filled with comment
                    return true;
                }

                // We did not found a comment mark
                return false;
            }

            // This line was empty...
            return true;
        }

        /// <summary>
        /// Indicate if a database query was terminated
        /// </summary>
        /// <param name="query">Query to check for termination</param>
        /// <param name="isProcedure">Does this query represents a SQL procedure</param>
        /// <returns>True if a query was terminated (check previously that its contents are usable)</returns>
        static private bool isLineEnded(string query, bool isProcedure)
        {
            // A procedure body holds many ";" of its own, so it ends only on "plpgsql;" or "$$;".
            // For example, "$$ LANGUAGE plpgsql;" ends it, but an inner "RETURN x;" does not.
            if (isProcedure)
            {
                // The command text built so far is checked, not only the last line. Once a
                // statement is in procedure mode, a plain ";" never ends it.
                return query.Contains("plpgsql;") || query.Contains("$$;");
            }

            // We did not find the line termination if it is a standard line
            return query.Contains(";");
        }
        /// <summary>
        /// Execute a database base script
        /// </summary>
        /// <param name="filePath">The absolute file path</param>
        private void executeDatabaseScript(string filePath)
        {
            // Execute the basic database script unless the multiconsole mode is 2
            if (myApp.settings.multiconsoleMode != 2)
            {
                // Kept outside the try so the command being built exists for the whole read loop.
                string command = "";

                try
                {
                    // Open base database script file
                    using (var reader = new StreamReader(filePath, Encoding.UTF8))
                    {
                        // This flag is set per statement. It is true once any line of that
                        // statement contains "$$", so a plain statement switches to procedure
                        // rules as soon as a "$$" line is read.
                        Boolean isProcedure = false;  // Indicate if we are into a procedure script

                        // As long as we did not reach the end of file
                        string line = null;
                        // Skip the leading comment lines so the first statement starts on code. If
                        // the file holds only comments or blank lines, line is null and nothing is
                        // executed.
                        do
                        {
                            line = reader.ReadLine();
                        } while (line != null && isCommentLine(line)); // While the line is a comment

                        // Each pass builds and runs exactly one statement. Statements run one by
                        // one in file order, and those already run stay applied if a later one
                        // fails.
                        while (line != null)
                        {
                            // Start a new line
                            command = "";
                            // The first line of a statement can already open a dollar-quoted body,
                            // such as "CREATE FUNCTION f() RETURNS void AS $$".
                            isProcedure = line.Contains("$$");

                            // While the line was not correctly terminated
                            while (line != null && !isLineEnded(command, isProcedure))
                            {
                                // Append to current command
                                command += line + Environment.NewLine;

                                // Read next line
                                do
                                {
                                    // Comment and blank lines inside a statement are dropped here,
                                    // so they never reach the command text.
                                    line = reader.ReadLine();
                                } while (line != null && isCommentLine(line)); // While the line is a comment

                                // A "$$" line found later switches the statement to procedure
                                // termination. This is checked on the line about to be appended,
                                // before the next end test.
                                if (line != null && line.Contains("$$"))
                                {
                                    isProcedure = true;
                                }
                            }
                            
                            // Execute the query found
                            using (NpgsqlCommand tempCmd = new NpgsqlCommand(command, myConnection))
                            {
                                // Do not try to read (there is no return of this kind of query)
                                getExecuteNonQuery(tempCmd);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure is reported as a malformed script: file access errors, a
                    // statement rejected by the server, or a lost connection.
                    myLogs.addLogEntry("Malformed base BDD script - " + PlatinumTools.getEntireExceptionMessage(ex), EventTypes.error);
                    // The inner exception is logged but not attached to this one, so callers see
                    // only the script type.
                    throw new InvalidDBScriptException("Malformed database BASE script file!");
                }
            }
        }

        /// <summary>
        /// Close the database connexion
        /// </summary>
        public void closeDBConnexion()
        {
            // Check that database was not closed
            if (this.isConnected)
            {
                // A null database status means the state is not known yet and is treated as
                // available. Only an explicit false skips closing, and then isConnected stays
                // true.
                if (!myApp.getDatabaseStatus().HasValue || Convert.ToBoolean(myApp.getDatabaseStatus()))
                {
                    // database was open just close it
                    this.myConnection.Close();
                    // Disposing after Close means this connection object cannot be reused. The
                    // next open always creates a new one.
                    this.myConnection.Dispose();
                    // Cleared only here, so a skipped close leaves the flag set.
                    this.isConnected = false;
                }
            }
        }
        
        /// <summary>
        /// Open the database connexion
        /// </summary>
        /// <param name="connectString">Npgsql connect string</param>
        /// <returns>Connexion was successfull</returns>
        public Boolean openDBConnexion(string connectString)
        {
            // Check if there is an alreay open connexion
            if (this.isConnected)
            {
                // Reopening always drops the current connection first, so two connections never
                // stay open at once.
                closeDBConnexion();
            }
            // Checked again because closeDBConnexion may have skipped the close when the status is
            // false. In that case this method returns false without connecting.
            if (!this.isConnected)
            {
                // Same availability rule as everywhere in this class: null or true allows the
                // access.
                if (!myApp.getDatabaseStatus().HasValue || Convert.ToBoolean(myApp.getDatabaseStatus()))
                {
                    // Process connexion to DB
                    try
                    {
                        this.myConnection = new NpgsqlConnection(connectString);
                        myConnection.Open();
                        // Set only after Open succeeds, so a failed open never leaves the flag
                        // true.
                        this.isConnected = true;
                        return true;
                    }
                    catch (Exception e)
                    {
                        // Failure is reported through the log and the return value, not by
                        // throwing.
                        myLogs.addLogEntry("Unable to connect to database - " + PlatinumTools.getEntireExceptionMessage(e), EventTypes.error);
                        //Fire event to handle automatic reconnection
                        if (DatabaseConnectFailure != null)
                        {
                            // Subscribers use this event to drive automatic reconnection. It fires
                            // on every failed attempt.
                            this.DatabaseConnectFailure(this, new EventArgs());
                        }
                        return false;
                    }   
                }
            }

            // Well, the database is not open...we cannot do anything in. Failing gracefully is not even necessary here
            return false;
        }

        /// <summary>
        /// Get all defined procedures
        /// </summary>
        /// <returns>A hash set of procedures</returns>
        public Procedures getProcedures()
        {
            // When the database is marked unavailable, an empty set is returned instead of an
            // error.
            Procedures ret = new Procedures();
            if (!myApp.getDatabaseStatus().HasValue || Convert.ToBoolean(myApp.getDatabaseStatus()))
            {
                // Rows come from the procedure table joined with its translation table. A
                // procedure with several translation rows can therefore come back several times.
                using (NpgsqlCommand myCommand = new NpgsqlCommand("SELECT * FROM PROCEDURE, TRAD_PROCEDURE WHERE procedure.idprocedure=trad_procedure.fk_idprocedure ORDER BY name", myConnection))
                {
                    NpgsqlDataReader dr = getExecuteReader(myCommand);
                    // With true, procedures are kept however many protocols they have.
                    fillProceduresHashset(dr, ret, true);                // true means show all
                }
            }
            return ret;
        }
        /// <summary>
        /// Get procedures given a data reader (all revolving around fully filling up procedures)
        /// </summary>
        /// <param name="dr"></param>
        /// <param name="ret"></param>
        /// <param name="showall">reveal even features that doesn't have protocols</param>
        private void fillProceduresHashset(NpgsqlDataReader dr, Procedures ret, bool showall)
        {
            // The rows are read first and the reader closed: a second query then runs for each procedure row.
            try
            {
                List<Tuple<int, string, string, string, ImagerExamID>> readRows = new List<Tuple<int, string, string, string, ImagerExamID>>();
                while (dr.Read())
                {
                    // The id goes through Int16, so an id outside -32768..32767 throws an
                    // overflow, which is reported as a DBException below.
                    int temID = Convert.ToInt16(dr.GetValue(dr.GetOrdinal("idprocedure")));
                    string body_part = dr.GetValue(dr.GetOrdinal("fk_bodypart")).ToString();
                    string feetToHead = dr.GetValue(dr.GetOrdinal("feet_to_head")).ToString();
                    string workstationID = dr.GetValue(dr.GetOrdinal("fk_geneid")).ToString();
                    string mode = dr.GetValue(dr.GetOrdinal("fk_idtablemode")).ToString();
                    string imager = dr.GetValue(dr.GetOrdinal("fk_idimager")).ToString();
                    string name = dr.GetValue(dr.GetOrdinal("name")).ToString();
                    ImagerExamID id = null;
                    // A procedure without a workstation gets a null ImagerExamID. Otherwise the
                    // workstation id must parse as a byte, 0..255.
                    if (!string.IsNullOrEmpty(workstationID))
                    {
                        id = new ImagerExamID(new WorkstationID(Convert.ToByte(workstationID), PlatinumIDs.PlatinumModes.getMode(mode)), PlatinumIDs.PlatinumImagers.getImager(imager));
                    }
                    readRows.Add(Tuple.Create(temID, body_part, feetToHead, name, id));
                }
                dr.Close();
                foreach (Tuple<int, string, string, string, ImagerExamID> row in readRows)
                {
                    int temID = row.Item1;
                    string body_part = row.Item2;
                    string feetToHead = row.Item3;
                    string name = row.Item4;
                    ImagerExamID id = row.Item5;
                    // One protocol query runs per procedure row, so N procedures cost N+1 queries.
                    Protocols p = getCorrespondanceProtocols(temID);
                    // Unless showall is set, only procedures with at least two protocols are kept.
                    // A procedure with exactly one protocol is left out.
                    if (p.Count() > 1 || showall)
                    {
                        Procedure tem = new Procedure(temID, body_part, name, id, feetToHead, p);
                        ret.Add(tem);
                    }
                }
            }
            catch (Exception e)
            {
                dr.Close();
                // Every read or conversion failure, including failures in the nested protocol
                // query, is turned into a DBException that carries the full message chain.
                throw new DBException("Unable to return procedures hashset! - " + PlatinumTools.getEntireExceptionMessage(e));
            }
        }
        /// <summary>
        /// Get all protocols linked to a procedure given the procedure id in the database
        /// </summary>
        /// <param name="procedureID">Procedure ID in database</param>
        /// <returns>List of protocols</returns>
        private Protocols getCorrespondanceProtocols(int procedureID)
        {
            Protocols ret = new Protocols();
            // Protocols come back in their sequenceorder within the procedure.
            using (NpgsqlCommand myCommand = new NpgsqlCommand("SELECT * FROM PROTOCOL, TRAD_PROTOCOL, CORRESPONDS WHERE fk_idprocedure='" +  procedureID + "' AND protocol.idprotocol = corresponds.fk_idprotocol AND TRAD_PROTOCOL.fk_idprotocol = protocol.idprotocol order by sequenceorder", myConnection))
            {
                NpgsqlDataReader dr = getExecuteReader(myCommand);
                fillProtocolHashset(dr, ret);
            }
            return ret;
        }


        /// <summary>
        /// Get procedures by id of protection in correspondance
        /// </summary>
        /// <param name="id">Protocol ID</param>
        /// <returns></returns>
        public Procedures getProceduresByProtocolID(int id)
        {
            Procedures ret = new Procedures();
            // The procedures returned are those linked to protocol id through the corresponds
            // table.
            if (!myApp.getDatabaseStatus().HasValue || Convert.ToBoolean(myApp.getDatabaseStatus()))
            {
                using (NpgsqlCommand myCommand = new NpgsqlCommand("SELECT * FROM PROCEDURE, TRAD_PROCEDURE, CORRESPONDS WHERE fk_idprotocol = '" + id + "' AND procedure.idprocedure=trad_procedure.fk_idprocedure AND procedure.idprocedure=corresponds.fk_idprocedure ORDER BY name", myConnection))
                {
                    NpgsqlDataReader dr = getExecuteReader(myCommand);
                    // Protocol counts are ignored here, as the true argument shows.
                    fillProceduresHashset(dr, ret, true);                // true means show all
                }
            }
            return ret;
        }

        /// <summary>
        /// Indicate if a protocol belongs at least to a procedure
        /// </summary>
        /// <param name="protocolID">Protocol ID to test</param>
        /// <returns>True if it belongs to at least on eprocedure (like abdominal LAT (lateral view) for example)</returns>
        public Boolean belongsToAProcedure(int protocolID)
        {
            // Unlike the other queries here, this one throws instead of returning an empty result
            // when the database is marked unavailable.
            if (!myApp.getDatabaseStatus().HasValue || Convert.ToBoolean(myApp.getDatabaseStatus()))
            {
                using (NpgsqlCommand myCommand = new NpgsqlCommand("SELECT count(*) FROM corresponds where fk_idprotocol=" + protocolID + ";", myConnection))
                {
                    NpgsqlDataReader dr = getExecuteReader(myCommand);
                    // count(*) always returns one row, so a single Read is enough.
                    dr.Read();
                    int val = Convert.ToInt32(dr.GetValue(0).ToString());
                    dr.Close();
                    return val > 0;
                }
            }
            else
            {
                // Thrown only when the database status is explicitly false.
                throw new Exception("belongsToAProcedure - Could not execute query - database connection missing");
            }
        }

        /// <summary>
        /// NpgsqlDataReader get execute reader that handles database exception automatically
        /// </summary>
        /// <param name="command">The command to execute</param>
        /// <returns>The NpgsqlDataReader obtained from command.ExecuteReader()</returns>
        private NpgsqlDataReader getExecuteReader(NpgsqlCommand command)
        {
            NpgsqlDataReader myReader;
            try
            {
                // The reader is handed to the caller, who reads it inside the using of the
                // command.
                myReader = command.ExecuteReader();
                return myReader;
            }
            catch (NpgsqlException e)
            {
                // Case where the connection to the data base were lost ! (PostgreSQL service stopped - big emergency - lost everything !)
                if (e.Message.Contains("Connection is broken") || e.InnerException is IOException)
                {
                    myLogs.addLogEntry("Database connection was lost during runtime!", EventTypes.error);
                    if (DatabaseConnectFailure != null)
                    {
                        // Raised before rethrowing, so reconnection handling starts even if the
                        // caller catches the exception.
                        this.DatabaseConnectFailure(this, new EventArgs());
                    }                    
                }

                // pass exception upward
                throw;
            }

        }

        /// <summary>
        /// Execute a non query command that handles database exception automatically
        /// </summary>
        /// <param name="command">The command to execute</param>
        /// <returns>The number of rows obtained from command.ExecuteNonQuery()</returns>
        private int getExecuteNonQuery(NpgsqlCommand command)
        {
            int myReader;
            try
            {
                // Returns the affected row count reported by the server.
                myReader = command.ExecuteNonQuery();
                return myReader;
            }
            catch (NpgsqlException e)
            {
                // Case where the connection to the data base were lost ! (PostgreSQL service stopped - big emergency - lost everything !)
                if (e.Message.Contains("Connection is broken") || e.InnerException is IOException)
                {
                    myLogs.addLogEntry("Database connection was lost during runtime!", EventTypes.error);
                    if (DatabaseConnectFailure != null)
                    {
                        this.DatabaseConnectFailure(this, new EventArgs());
                    }
                }

                // pass exception upward
                throw;
            }
        }

        /// <summary>
        /// Get visible procedures with selected body parts
        /// </summary>
        /// <param name="bodyParts">Body parts</param>
        /// <param name="evenThoseSemiEmpty">Show procedure even semi-empy procedures</param>
        /// <returns>Get visible procedures</returns>
        public Procedures getVisibleProceduresByBodyParts(HashSet<string> bodyParts, Boolean evenThoseSemiEmpty)
        {
            Procedures ret = new Procedures();

            if (!myApp.getDatabaseStatus().HasValue || Convert.ToBoolean(myApp.getDatabaseStatus()))
            {
                // When no WHERE clause can be built, the query is skipped and an empty set is
                // returned.
                string where = buildBodyPartsSQLQuery("fk_bodypart", bodyParts);

                if (where != null)
                {
                    // The built clause must begin with WHERE, because the join condition is
                    // appended after it with AND.
                    using (NpgsqlCommand myCommand = new NpgsqlCommand("SELECT * FROM procedure, trad_procedure " + where + " AND procedure.idprocedure=trad_procedure.fk_idprocedure ORDER BY name;", myConnection))
                    {
                        NpgsqlDataReader dr = getExecuteReader(myCommand);
                        // The caller chooses whether procedures with fewer than two protocols are
                        // kept.
                        fillProceduresHashset(dr, ret, evenThoseSemiEmpty);
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Get procedure given a procedure ID in database
        /// </summary>
        /// <param name="id">ID given to a expected procedure in database</param>
        /// <returns>Procedure corresponding to the ID (or null)</returns>
        public Procedure getProcedureByID(int id)
        {
            Procedures ret = new Procedures();

            if (!myApp.getDatabaseStatus().HasValue || Convert.ToBoolean(myApp.getDatabaseStatus()))
            {
                using (NpgsqlCommand myCommand = new NpgsqlCommand("SELECT * FROM PROCEDURE, TRAD_PROCEDURE WHERE idprocedure='" + id + "' AND procedure.idprocedure=trad_procedure.fk_idprocedure", myConnection))
                {
                    NpgsqlDataReader dr = getExecuteReader(myCommand);
                    // All protocol counts are kept, so a procedure with that id is found whatever
                    // protocols it has.
                    fillProceduresHashset(dr, ret, true);
                }
            }

            // Returns null when no row matched or the database is marked unavailable.
            return ret.FirstOrDefault();
        }

        /// <summary>
        /// Get all procedures in the database linked to an list of body part
        /// </summary>
        /// <param name="bodyParts">The given body parts list</param>
        /// <returns>Matching procedures</returns>
        public Procedures getProceduresByBodyParts(HashSet<string> bodyParts)
        {
            Procedures ret = new Procedures();

            if (!myApp.getDatabaseStatus().HasValue || Convert.ToBoolean(myApp.getDatabaseStatus()))
            {
                // Same body part filter as getVisibleProceduresByBodyParts, but here every
                // procedure is kept regardless of its protocol count.
                string where = buildBodyPartsSQLQuery("fk_bodypart", bodyParts);

                if (where != null)
                {
                    using (NpgsqlCommand myCommand = new NpgsqlCommand("SELECT * FROM PROCEDURE, TRAD_PROCEDURE " + where + " AND procedure.idprocedure=trad_procedure.fk_idprocedure ORDER BY name", myConnection))
                    {
                        NpgsqlDataReader dr = getExecuteReader(myCommand);
                        fillProceduresHashset(dr, ret, true);
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Get all protocols used in Urology
        /// </summary>
        /// <returns>All Urology protocols in a hashset</returns>
        public Protocols getUrologyProtocols()
        {
            Protocols ret = new Protocols();
            if (!myApp.getDatabaseStatus().HasValue || Convert.ToBoolean(myApp.getDatabaseStatus()))
            {
                // The table mode is matched against the literal 'urology'.
                using (NpgsqlCommand myCommand = new NpgsqlCommand("SELECT * FROM PROTOCOL, TRAD_PROTOCOL WHERE fk_idtablemode='urology' AND protocol.idprotocol=trad_protocol.fk_idprotocol ORDER BY name", myConnection))
                {
                    NpgsqlDataReader dr = getExecuteReader(myCommand);
                    fillProtocolHashset(dr, ret);
                }
            }
            return ret;            
        }

        /// <summary>
        /// Get all protocols for tomography
        /// </summary>
        /// <returns>Tomography protocols</returns>
        public Protocols getTomographyProtocols(int platinumMode)
        {
            Protocols ret = new Protocols();
            if (!myApp.getDatabaseStatus().HasValue || Convert.ToBoolean(myApp.getDatabaseStatus()))
            {
                string idTableMode = "tomography";
                // Only the tomosynthesis mode changes the filter. Every other mode value reads the
                // 'tomography' protocols.
                if (platinumMode == PlatinumIDs.PlatinumModes.Tomosynthesis) 
                {
                    idTableMode = "tomosynthesis"; 
                }
                using (NpgsqlCommand myCommand = new NpgsqlCommand("SELECT * FROM PROTOCOL, TRAD_PROTOCOL WHERE fk_idtablemode='" + idTableMode + "' AND protocol.idprotocol=trad_protocol.fk_idprotocol ORDER BY name", myConnection))
                {
                    NpgsqlDataReader dr = getExecuteReader(myCommand);
                    fillProtocolHashset(dr, ret);
                }
            }

            return ret;
        }

        /// <summary>
        /// Get stitching procedures
        /// </summary>
        /// <param name="getEvenThoseWithoutProtocolsInside">Show procedure even those without any protocols</param>
        /// <returns>Stitching procedures</returns>
        public Procedures getStitchingProcedures(Boolean getEvenThoseWithoutProtocolsInside)
        {
            Procedures ret = new Procedures();
            if (!myApp.getDatabaseStatus().HasValue || Convert.ToBoolean(myApp.getDatabaseStatus()))
            {
                // Only procedures with a non-empty workstation id are returned. A NULL fk_geneid
                // also fails this comparison in SQL.
                using (NpgsqlCommand myCommand = new NpgsqlCommand("SELECT * FROM PROCEDURE, TRAD_PROCEDURE WHERE fk_geneid != '' AND procedure.idprocedure=trad_procedure.fk_idprocedure ORDER BY name", myConnection))
                {
                    NpgsqlDataReader dr = getExecuteReader(myCommand);

                    // Fill stitching procedures HashSet
                    fillProceduresHashset(dr, ret, getEvenThoseWithoutProtocolsInside);
                }
            }
            return ret;
        }
        


        /// <summary>
        /// Get protocols settings given one particular protocol
        /// </summary>
        /// <param name="p">the particular protocol</param>
        /// <returns></returns>
        public HashSet<APRProtocol> getProtocolSettings(Protocol p)
        {
            // Allocate hashset
            HashSet<APRProtocol> ret = new HashSet<APRProtocol>();

            // Access database
            if (!myApp.getDatabaseStatus().HasValue || Convert.ToBoolean(myApp.getDatabaseStatus()))
            {             
                // The lookup uses only p.myId. The set is built from rows matching that id, one
                // per translation row.
                using (NpgsqlCommand myCommand = new NpgsqlCommand("SELECT * FROM PROTOCOL, TRAD_PROTOCOL WHERE protocol.idprotocol = trad_protocol.fk_idprotocol AND idprotocol='" + p.myId + "'", myConnection))
                {
                    NpgsqlDataReader dr = getExecuteReader(myCommand);

                    // Fill HashSet
                    ret = getAPRProtocolHashset(dr);
                }
            }
            // Return hashset
            return ret;
        }

        /// <summary>
        /// Get all protocols settings
        /// </summary>
        /// <returns></returns>
        public HashSet<APRProtocol> getAllProtocolsSettings()
        {
            // Allocate hashset
            HashSet<APRProtocol> ret = new HashSet<APRProtocol>();

            // Access database
            if (!myApp.getDatabaseStatus().HasValue || Convert.ToBoolean(myApp.getDatabaseStatus()))
            {
                using (NpgsqlCommand myCommand = new NpgsqlCommand("SELECT * FROM PROTOCOL, TRAD_PROTOCOL WHERE protocol.idprotocol = trad_protocol.fk_idprotocol ORDER BY name", myConnection))
                {
                    NpgsqlDataReader dr = getExecuteReader(myCommand);

                    // Fill HashSet
                    ret = getAPRProtocolHashset(dr);
                }
            }
            // Return hashset
            return ret;
        }

        /// <summary>
        /// Fill the configuration table settings hashtable with database reader
        /// </summary>
        /// <param name="reader">The database reader</param>
        /// <returns>The hashset</returns>
        private HashSet<TableConfiguration> getTableAPRHashset(NpgsqlDataReader reader)
        {
            // Allocate configuration table hashset
            HashSet<TableConfiguration> ret = new HashSet<TableConfiguration>();
            List<TableConfiguration> readConfigurations = new List<TableConfiguration>();

            // Read all
            while (reader.Read())
            {
                // Initialize configuration table for APR
                TableConfiguration toAdd = new TableConfiguration();

                // The setting id is kept as text and is used as is in the translation lookup
                // below.
                toAdd.id = reader.GetValue(reader.GetOrdinal("idtablesetting")).ToString();

                // Resource icon
                string tempValueString = reader.GetValue(reader.GetOrdinal("resourceid")).ToString();
                // An empty column leaves the default value of TableConfiguration. This applies to
                // every field read below.
                if (!String.IsNullOrEmpty(tempValueString))
                {
                    toAdd.resourceIcon = tempValueString;
                }
                                
                tempValueString = reader.GetValue(reader.GetOrdinal("crossval")).ToString();
                if (!String.IsNullOrEmpty(tempValueString))
                {
                    // Parsed with the current culture, so the decimal separator stored as text
                    // must match the machine culture.
                    toAdd.transversalCollimator = Convert.ToDouble(tempValueString);
                }

                tempValueString = reader.GetValue(reader.GetOrdinal("longval")).ToString();
                if (!String.IsNullOrEmpty(tempValueString))
                {
                    toAdd.longitudinalCollimator = Convert.ToDouble(tempValueString);
                }

                tempValueString = reader.GetValue(reader.GetOrdinal("panelioval")).ToString();
                if (!String.IsNullOrEmpty(tempValueString))
                {
                    toAdd.panelIO = Convert.ToDouble(tempValueString);
                }

                tempValueString = reader.GetValue(reader.GetOrdinal("panelhfval")).ToString();
                if (!String.IsNullOrEmpty(tempValueString))
                {
                    toAdd.panelHF = Convert.ToDouble(tempValueString);
                }

                tempValueString = reader.GetValue(reader.GetOrdinal("lifterval")).ToString();
                if (!String.IsNullOrEmpty(tempValueString))
                {
                    toAdd.lifterValue = Convert.ToDouble(tempValueString);
                }

                tempValueString = reader.GetValue(reader.GetOrdinal("focalval")).ToString();
                if (!String.IsNullOrEmpty(tempValueString))
                {
                    toAdd.focal = Convert.ToDouble(tempValueString);
                }

                tempValueString = reader.GetValue(reader.GetOrdinal("tiltingval")).ToString();
                if (!String.IsNullOrEmpty(tempValueString))
                {
                    toAdd.tiltingValue = Convert.ToDouble(tempValueString);
                }

                tempValueString = reader.GetValue(reader.GetOrdinal("tubeincidenceval")).ToString();
                if (!String.IsNullOrEmpty(tempValueString))
                {
                    toAdd.tube = Convert.ToDouble(tempValueString);
                }

                tempValueString = reader.GetValue(reader.GetOrdinal("directmode")).ToString();
                if (!String.IsNullOrEmpty(tempValueString))
                {
                    // Convert.ToBoolean accepts only "True" or "False" text, in any case. Any
                    // other text throws.
                    toAdd.directMode = Convert.ToBoolean(tempValueString);
                }

                tempValueString = reader.GetValue(reader.GetOrdinal("ispositionvisible")).ToString();
                if (!String.IsNullOrEmpty(tempValueString))
                {
                    toAdd.isPositionVisible = Convert.ToBoolean(tempValueString);
                }

                tempValueString = reader.GetValue(reader.GetOrdinal("columnval")).ToString();
                if (!String.IsNullOrEmpty(tempValueString))
                {
                    toAdd.column = Convert.ToDouble(tempValueString);
                }

                tempValueString = reader.GetValue(reader.GetOrdinal("sidval")).ToString();
                if (!String.IsNullOrEmpty(tempValueString))
                {
                    toAdd.sid = Convert.ToDouble(tempValueString);
                }

                tempValueString = reader.GetValue(reader.GetOrdinal("fk_idcolfilter")).ToString();
                if (!String.IsNullOrEmpty(tempValueString))
                {
                    toAdd.colfilter = Convert.ToInt32(tempValueString);
                }
                readConfigurations.Add(toAdd);
            }
            // The reader is closed first: one extra query then runs per setting row on the same connection.
            reader.Close();
            foreach (TableConfiguration toAdd in readConfigurations)
            {
                using (NpgsqlCommand myCommand = new NpgsqlCommand("SELECT * FROM TRAD_TABLE_SETTING WHERE fk_idtablesetting='" + toAdd.id + "' AND fk_idLanguage='EN'", myConnection))
                {
                    NpgsqlDataReader dr = getExecuteReader(myCommand);
                    String name = "";
                    // If several English rows exist, the last one read wins.
                    while (dr.Read())
                    {
                        name = dr.GetValue(dr.GetOrdinal("name")).ToString();
                    }
                    dr.Close();
                    // name starts as "" and ToString never gives null, so englishName is always
                    // set, and is "" when no English row exists.
                    if (name != null)
                    {
                        toAdd.englishName = name;
                    }

                    // Added inside the using, after the name lookup, so each setting is added
                    // exactly once per outer row.
                    ret.Add(toAdd);
                }
            }

            return ret;
        }

        /// <summary>
        /// Get all workstation corresponding to a given imager
        /// </summary>
        /// <param name="imager">The imager index</param>
        /// <param name="includeStitching">Indicate if returned workstations will include stitching workstations</param>
        /// <returns>List of matching workstations</returns>
        public Workstations getWorkstationsByImager(int imager, Boolean includeStitching)
        {
            // Instaciate return
            Workstations retVal = new Workstations();

            // If the database was available
            if (!myApp.getDatabaseStatus().HasValue || Convert.ToBoolean(myApp.getDatabaseStatus()))
            {
                // Get matching workstations
                string query = "SELECT * FROM workstation, table_mode " +
                    "WHERE (workstation.fk_idtablemode, workstation.geneid) in " +
                        "(SELECT fk_idtablemode, fk_geneid FROM IMAGER_EXAMS WHERE fk_idimager='" + PlatinumIDs.PlatinumImagers.getDatabaseImager((int) imager) + "') " +
                    "AND (workstation.fk_idtablemode = table_mode.idtablemode)";

                // Remove the stitching workstation if requested
                if (!includeStitching)
                    query += " AND (workstation.fk_idtablemode != 'stitching')";

                // The stitching exclusion must be appended before the terminator.
                query += ";";

                // Each workstation row is joined to its table mode row through the table_mode
                // join.
                using (NpgsqlCommand myCommand = new NpgsqlCommand(query, myConnection))
                {
                    // Execute query
                    NpgsqlDataReader dr = getExecuteReader(myCommand);

                    // Loop in results
                    foreach (Workstation tempWorkstation in getWorkstationsFromHashset(dr))
                    {
                        // Add it to the return list
                        retVal.Add(tempWorkstation);
                    }
                }
            }
            // If the database is unavailable
            else
            {
                // Look in JSON file for matching workstations
                foreach (WorkstationsImagerPair tempWorkstationImager in getWorkstationsImagerPairs(includeStitching))
                {
                    // If matching imager
                    if (tempWorkstationImager.availableImagers.Contains(imager))
                    {
                        // The fallback pairs come from a file when the database is explicitly
                        // unavailable, so results still come back offline.
                        retVal.Add(tempWorkstationImager.workstation);
                    }
                }
            }

            // Return list
            return retVal;
        }

        /// <summary>
        /// Get all workstation corresponding to a given imager and a given table mode
        /// </summary>
        /// <param name="imager">The imager index</param>
        /// <param name="mode">The mode index</param>
        /// <returns>List of matching workstations</returns>
        public Workstations getWorkstationsBy(int imager, int mode)
        {
            // Instaciate return
            Workstations retVal = new Workstations();

            // If the database was available
            if (!myApp.getDatabaseStatus().HasValue || Convert.ToBoolean(myApp.getDatabaseStatus()))
            {
                // Get matching workstations
                string query = "SELECT * FROM workstation, table_mode " +
                    "WHERE (workstation.fk_idtablemode, workstation.geneid) in " +
                        "(SELECT fk_idtablemode, fk_geneid FROM IMAGER_EXAMS WHERE fk_idimager='" + PlatinumIDs.PlatinumImagers.getDatabaseImager((int)imager) + "') " +
                    "AND (workstation.fk_idtablemode = table_mode.idtablemode) " +
                    "AND (workstation.fk_idtablemode = '" + PlatinumIDs.PlatinumModes.getDatabaseMode((int)mode) + "')";

                // Both the imager and the mode filter are applied in SQL. The offline branch below
                // applies the same pair of filters.
                using (NpgsqlCommand myCommand = new NpgsqlCommand(query, myConnection))
                {
                    // Execute query
                    NpgsqlDataReader dr = getExecuteReader(myCommand);

                    // Loop in results
                    foreach (Workstation tempWorkstation in getWorkstationsFromHashset(dr))
                    {
                        // Add it to the return list
                        retVal.Add(tempWorkstation);
                    }
                }
            }
            // If the database is unavailable
            else
            {
                // Look in JSON file for matching workstations
                foreach (WorkstationsImagerPair tempWorkstationImager in getWorkstationsImagerPairs(true))
                {
                    // If matching imager and mode
                    if (tempWorkstationImager.availableImagers.Contains(imager) && tempWorkstationImager.workstation.myID.tableMode == mode)
                    {
                        // Stitching workstations are included offline (true above), matching the
                        // database branch, which has no stitching filter.
                        retVal.Add(tempWorkstationImager.workstation);
                    }
                }
            }

            // Return list
            return retVal;
        }

    }
}
