/*
 * Reads, creates, updates and deletes imaging protocols and their exposure settings in a
 * PostgreSQL database through Npgsql, as one part of a partial connection class. Reads build
 * protocol objects from one reader, close it, and then run further queries per protocol and per
 * setting to attach settings, fluoroscopy values and English position details. The public write
 * methods run only when multiconsoleMode is not SlaveConsole and the database status is null or
 * true. Each of them wraps several statements in one transaction and calls
 * deleteSettingsByProtocol and fillSettings inside it, so those helpers do not start or commit
 * their own. Every executed write statement is then handed to saveQuery, and text values are put
 * into the concatenated SQL only after going through escapeSQLQuotes.
 */
using PlatinumView;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Automation;
using Npgsql;
using System.Data;
using Microsoft.Win32;
using System.ServiceProcess;
using System.Windows.Forms;


namespace PlatinumView
{
    public partial class PlatinumDataConnection : IDisposable
    {
        // ---------------- [ APR / Protocols ] -----------------
        /// <summary>
        /// Returns the HashSet from the database thanks to a NpgsqlDataReader.
        /// </summary>
        /// <param name="dr">The NpgsqlDataReader that reads our query</param>
        /// <returns>The protocols set as an HashSet</returns>
        private HashSet<APRProtocol> getAPRProtocolHashset(NpgsqlDataReader dr)
        {
            // protos is the result. HashSet.Add decides duplicates by APRProtocol's own equality.
            // readProtos keeps every row in read order so the settings loop can run after the
            // reader has been drained.
            HashSet<APRProtocol> protos = new HashSet<APRProtocol>();
            List<APRProtocol> readProtos = new List<APRProtocol>();
            // Each row is one protocol, and columns are found by name. The query behind dr must
            // therefore return idprotocol, fk_idbodypart, fk_idlaterality, fk_idtablemode,
            // fk_geneid, fk_idimager and name, or GetOrdinal throws.
            while (dr.Read())
            {
                APRProtocol proto = new APRProtocol();
                // idprotocol must be non-null, because Convert.ToInt32 throws InvalidCastException
                // on DBNull.
                int protoId = Convert.ToInt32(dr.GetValue(dr.GetOrdinal("idprotocol")));
                // DBNull.ToString() returns an empty string, so NULL foreign keys arrive here as
                // "" rather than null.
                string bodyPartId = dr.GetValue(dr.GetOrdinal("fk_idbodypart")).ToString();
                string laterality = dr.GetValue(dr.GetOrdinal("fk_idlaterality")).ToString();
                string mode = dr.GetValue(dr.GetOrdinal("fk_idtablemode")).ToString();
                // This text is later parsed with Convert.ToByte. Only 0–255 are accepted: "3"
                // becomes 3, "300" throws OverflowException, and "" (a NULL column) throws
                // FormatException.
                string geneID = dr.GetValue(dr.GetOrdinal("fk_geneid")).ToString();
                string imager = dr.GetValue(dr.GetOrdinal("fk_idimager")).ToString();
                string name = dr.GetValue(dr.GetOrdinal("name")).ToString();
                proto.id = protoId;
                proto.laterality = laterality;
                proto.englishName = name;
                // The exam context nests a WorkstationID (gene byte plus the table mode mapped by
                // getMode) inside an ImagerExamID with the imager mapped by getImager.
                proto.examContext = new ImagerExamID(new WorkstationID(
                    Convert.ToByte(geneID), PlatinumIDs.PlatinumModes.getMode(mode)),
                    PlatinumIDs.PlatinumImagers.getImager(imager));
                // An empty body part, which includes a NULL column, is stored as null. The write
                // methods turn null back into "" before inserting, so the value round-trips as
                // NULL/""/null.
                if (!String.IsNullOrEmpty(bodyPartId))
                {
                    proto.bodyPartIdBelongsTo = bodyPartId;
                }
                else
                {
                    proto.bodyPartIdBelongsTo = null;
                }
                readProtos.Add(proto);
            }
            // the reader is closed before the settings of each protocol are queried on the same connection
            dr.Close();
            // Each buffered protocol costs one SETTING query plus two queries per setting
            // (SCOPY_SETTING and TRAD_SETTING). For example, 3 protocols with 2 settings each cost
            // 3 + 3·2·2 = 15 queries after the first one.
            foreach (APRProtocol proto in readProtos)
            {
                int protoId = proto.id;
                // Now let's get its APR set
                using (NpgsqlCommand cmdSettings = new NpgsqlCommand("SELECT * FROM SETTING WHERE fk_idprotocol='" + protoId + "'", myConnection))
                {
                    NpgsqlDataReader drSettings = getExecuteReader(cmdSettings);
                    // Settings are buffered as (idsetting, APR) pairs so drSettings can be closed
                    // before the per-setting queries reuse myConnection. Npgsql allows only one
                    // open reader per connection.
                    List<KeyValuePair<string, APR>> readAPRs = new List<KeyValuePair<string, APR>>();
                    while (drSettings.Read())
                    {
                        APR apr = new APR();
                        string aprId = drSettings.GetValue(drSettings.GetOrdinal("idsetting")).ToString();
                        apr.kV = Math.Round(Convert.ToDouble(drSettings.GetValue(drSettings.GetOrdinal("tensionval"))), 2);
                        apr.mA = Math.Round(Convert.ToDouble(drSettings.GetValue(drSettings.GetOrdinal("intensityval"))), 2);
                        apr.opacityDensity = Math.Round(Convert.ToDouble(drSettings.GetValue(drSettings.GetOrdinal("opacitydensity"))), 2);
                        apr.ms = Math.Round(Convert.ToDouble(drSettings.GetValue(drSettings.GetOrdinal("exposuretime"))), 2);
                        // The AEC flags go through Convert.ToBoolean, which accepts a database
                        // boolean but throws InvalidCastException on DBNull.
                        apr.leftAECEnabled = Convert.ToBoolean(drSettings.GetValue(drSettings.GetOrdinal("leftaecenabled")));
                        apr.centerAECEnabled = Convert.ToBoolean(drSettings.GetValue(drSettings.GetOrdinal("centeraecenabled")));
                        apr.rightAECEnabled = Convert.ToBoolean(drSettings.GetValue(drSettings.GetOrdinal("rightaecenabled")));
                        // Position, focal spot, patient type, technique, film screen and table
                        // setting stay as foreign-key strings, with NULL read as "".
                        apr.patientPosition = drSettings.GetValue(drSettings.GetOrdinal("fk_idpatientposition")).ToString();
                        apr.viewPosition = drSettings.GetValue(drSettings.GetOrdinal("fk_idviewposition")).ToString();
                        apr.focalSpot = drSettings.GetValue(drSettings.GetOrdinal("fk_idfocalspot")).ToString();
                        apr.patientType = drSettings.GetValue(drSettings.GetOrdinal("fk_idpatienttype")).ToString();
                        apr.exposureTechnique = drSettings.GetValue(drSettings.GetOrdinal("fk_idexposuretechnique")).ToString();
                        apr.filmScreen = drSettings.GetValue(drSettings.GetOrdinal("fk_idfilmscreen")).ToString();
                        apr.tableAPRid = drSettings.GetValue(drSettings.GetOrdinal("fk_idtablesetting")).ToString();
                        // crossval fills the Y aperture and longval fills the X aperture. Unlike
                        // kV, mA, ms and mAs, these two are not rounded.
                        apr.collimatorYAperture = Convert.ToDouble(drSettings.GetValue(drSettings.GetOrdinal("crossval")));
                        apr.collimatorXAperture = Convert.ToDouble(drSettings.GetValue(drSettings.GetOrdinal("longval")));
                        apr.gridPresence = Convert.ToBoolean(drSettings.GetValue(drSettings.GetOrdinal("gridneeded")));
                        apr.mas = Math.Round(Convert.ToDouble(drSettings.GetValue(drSettings.GetOrdinal("masval"))), 2);
                        apr.collimatorFilter = drSettings.GetValue(drSettings.GetOrdinal("fk_idcolfilter")).ToString();
                        // The iris value is kept as text and not converted to a number.
                        apr.collimatorIrisAperture = drSettings.GetValue(drSettings.GetOrdinal("irisval")).ToString();
                        apr.collimatorAutomaticMode = Convert.ToBoolean(drSettings.GetValue(drSettings.GetOrdinal("collimatorautomode")));

                        // The tomography columns are optional. A NULL column gives "" through
                        // ToString, so the conversion is skipped and the field keeps whatever
                        // value new APR() gave it.
                        var o = drSettings.GetValue(drSettings.GetOrdinal("nbscan"));
                        if (!string.IsNullOrEmpty(o.ToString()))
                            apr.nbScans = Convert.ToDouble(o);

                        // A non-empty initialtod is wrapped in a UnitValue with Units.Instance.mm.
                        o = drSettings.GetValue(drSettings.GetOrdinal("initialtod"));
                        if (!string.IsNullOrEmpty(o.ToString()))
                            apr.initialTOD = new UnitValue(Convert.ToDouble(o), Units.Instance.mm);

                        // A non-empty scanangle is wrapped in a UnitValue with
                        // Units.Instance.degrees.
                        o = drSettings.GetValue(drSettings.GetOrdinal("scanangle"));
                        if (!string.IsNullOrEmpty(o.ToString()))
                            apr.scanAngle = new UnitValue(Convert.ToDouble(o), Units.Instance.degrees);

                        // A non-empty scaninterval is wrapped in a UnitValue with
                        // Units.Instance.mm.
                        o = drSettings.GetValue(drSettings.GetOrdinal("scaninterval"));
                        if (!string.IsNullOrEmpty(o.ToString()))
                            apr.scanInterval = new UnitValue(Convert.ToDouble(o), Units.Instance.mm);

                        o = drSettings.GetValue(drSettings.GetOrdinal("scanlength"));
                        if (!string.IsNullOrEmpty(o.ToString()))
                        {
                            // The scan length is rounded to one decimal, e.g. 2.46 becomes 2.5,
                            // before being wrapped with Units.Instance.s.
                            double scanLength = Math.Round(Convert.ToDouble(o), 1);
                            apr.scanLength = new UnitValue(scanLength, Units.Instance.s);
                        }

                        o = drSettings.GetValue(drSettings.GetOrdinal("tomofocal"));
                        // A non-empty tomofocal is wrapped in a UnitValue with Units.Instance.mm.
                        if (!string.IsNullOrEmpty(o.ToString()))
                            apr.tomofocal = new UnitValue(Convert.ToDouble(o), Units.Instance.mm);
                        // idsetting is kept beside the APR because the later SCOPY_SETTING and
                        // TRAD_SETTING lookups are keyed by it, and APR itself is not given the id
                        // here.
                        readAPRs.Add(new KeyValuePair<string, APR>(aprId, apr));
                    }
                    // This closes the settings reader so the per-setting queries below can open
                    // their own readers on myConnection.
                    drSettings.Close();
                    foreach (KeyValuePair<string, APR> readAPR in readAPRs)
                    {
                        string aprId = readAPR.Key;
                        APR apr = readAPR.Value;
                        //Get the S_COPY settings
                        using (var cmdScopy = new NpgsqlCommand("SELECT * FROM SCOPY_SETTING WHERE idsetting='" + aprId + "'", myConnection))
                        {
                            NpgsqlDataReader drScopy = getExecuteReader(cmdScopy);
                            while (drScopy.Read())
                            {
                                // Pulses per second, fkv and fma are rounded to two decimals like
                                // the other exposure values, and the mode, ABS, magnification,
                                // curve and dose-level keys are kept as strings.
                                apr.PPS = Math.Round(Convert.ToDouble(drScopy.GetValue(drScopy.GetOrdinal("pulseperseconds"))), 2);
                                apr.mode = drScopy.GetValue(drScopy.GetOrdinal("fk_idscopymode")).ToString();
                                apr.ABS = drScopy.GetValue(drScopy.GetOrdinal("fk_idscopyabs")).ToString();
                                apr.mag = drScopy.GetValue(drScopy.GetOrdinal("fk_idmagnification")).ToString();
                                apr.curveABS = drScopy.GetValue(drScopy.GetOrdinal("fk_idabscurve")).ToString();
                                apr.curveRAD = drScopy.GetValue(drScopy.GetOrdinal("fk_idradcurve")).ToString();
                                apr.doseLevel = drScopy.GetValue(drScopy.GetOrdinal("fk_iddoselevel")).ToString();
                                apr.fKv = Math.Round(Convert.ToDouble(drScopy.GetValue(drScopy.GetOrdinal("fkv"))), 2);
                                apr.fMa = Math.Round(Convert.ToDouble(drScopy.GetValue(drScopy.GetOrdinal("fma"))), 2);
                            }
                            // The reader is closed before the TRAD_SETTING query opens the next
                            // one on the same connection.
                            drScopy.Close();
                        }
                        // Get the multilingual settings --> English Language
                        using (NpgsqlCommand cmdTradSettings = new NpgsqlCommand("SELECT * FROM TRAD_SETTING WHERE fk_idsetting='" + aprId + "' AND fk_idLanguage='EN'", myConnection))
                        {
                            NpgsqlDataReader drTradSettings = getExecuteReader(cmdTradSettings);
                            // details starts as "" and takes the last matching row's
                            // bodypositiondetails. When no English row exists it stays "", and
                            // patientPositionDetails is then set to "".
                            string details = "";
                            while (drTradSettings.Read())
                            {
                                details = drTradSettings.GetValue(drTradSettings.GetOrdinal("bodypositiondetails")).ToString();
                            }
                            drTradSettings.Close();
                            if (details != null)
                            {
                                apr.patientPositionDetails = details;
                            }
                        }
                        // Settings are appended in the order the SETTING query returned them. That
                        // query has no ORDER BY, so the database decides the order.
                        proto.settings.Add(apr);
                    }
                    // The protocol is added only after all its settings are attached. If an equal
                    // protocol is already in the set, Add keeps the existing element.
                    protos.Add(proto);
                }
            }
            // If dr returned no rows, the set is empty.
            return protos;
        }

        // ---------------- [ Protocol Deletion ] -----------------
        /// <summary>
        /// Delete a protocol, throws a DBException if any error occurs
        /// </summary>
        /// <param name="proto">The protocol to delete</param>
        public void deleteProtocol(APRProtocol proto)
        {
            // On a SlaveConsole the method returns without deleting anything and without raising
            // an error.
            if (myApp.settings.multiconsoleMode == null || myApp.settings.multiconsoleMode != PlatinumIDs.MulticlientsModes.SlaveConsole)
            {
                // A null status counts as available. A status of false makes the method return
                // silently.
                if ((myApp.getDatabaseStatus() == null) || Convert.ToBoolean(myApp.getDatabaseStatus()))
                {
                    try
                    {
                        // Theory : first, delete corresponds
                        int id = proto.id;
                        // The transaction starts before the first DELETE, so the CORRESPONDS,
                        // TRAD_PROTOCOL, SETTING and PROTOCOL deletions are committed or rolled
                        // back as a unit.
                        startTransaction();
                        // Rows that carry fk_idprotocol (procedure links, translations, settings)
                        // are removed before the PROTOCOL row itself, which is deleted last.
                        string query = "DELETE FROM CORRESPONDS WHERE fk_idprotocol='" + id + "';";
                        using (NpgsqlCommand cmd = new NpgsqlCommand(query, this.myConnection))
                        {
                            this.getExecuteNonQuery(cmd);
                            // saveQuery receives the statement text only after getExecuteNonQuery
                            // returned. A statement that throws is never passed to it.
                            this.saveQuery(query);
                        }

                        // Second, delete the translated field in TRAD_PROTOCOL
                        query = "DELETE FROM TRAD_PROTOCOL WHERE fk_idprotocol='" + id + "';";
                        using (NpgsqlCommand cmd = new NpgsqlCommand(query, this.myConnection))
                        {
                            this.getExecuteNonQuery(cmd);
                            this.saveQuery(query);
                        }

                        // Third, all the settings
                        deleteSettingsByProtocol(id, false);

                        // Finally, let's delete the protocol
                        query = "DELETE FROM PROTOCOL WHERE idprotocol='" + id + "';";
                        using (NpgsqlCommand cmd = new NpgsqlCommand(query, this.myConnection))
                        {
                            this.getExecuteNonQuery(cmd);
                            this.saveQuery(query);
                        }
                        commitTransaction();
                        // The trace line is written only after the commit succeeded, with a
                        // millisecond timestamp and the protocol id.
                        Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | PlatinumDataConnection | Control | deleteProtocol(" + proto.id + ")");
                    }
                    catch (Exception exc)
                    {
                        // Any failure, including one from commitTransaction, rolls back and is
                        // rethrown as a DBException whose text comes from
                        // PlatinumTools.getEntireExceptionMessage.
                        rollbackTransaction();
                        throw new DBException(PlatinumTools.getEntireExceptionMessage(exc));
                    }
                }
            }
        }

        /// <summary>
        /// Deletes the APR settings of a Protocol
        /// </summary>
        /// <param name="id">The protocol's id</param>
        /// <param name="commitRollback">Whether to perform transaction rollback or commit</param>
        private void deleteSettingsByProtocol(int id, bool commitRollback)
        {
            // Only the SlaveConsole check is done here. The database status is checked by the
            // public callers before they reach this method.
            if (myApp.settings.multiconsoleMode == null || myApp.settings.multiconsoleMode != PlatinumIDs.MulticlientsModes.SlaveConsole)
            {
                // Make an array of the APRs id to delete their trad fields, before...
                string query = "SELECT * FROM SETTING WHERE fk_idprotocol='" + id + "'";
                using (NpgsqlCommand cmdAPR = new NpgsqlCommand(query, this.myConnection))
                {
                    // This read runs outside the try, so a failure here propagates as the raw
                    // exception instead of a DBException.
                    NpgsqlDataReader drAPR = getExecuteReader(cmdAPR);
                    HashSet<string> aprsIDs = new HashSet<string>();
                    while (drAPR.Read())
                    {
                        aprsIDs.Add(drAPR.GetValue(drAPR.GetOrdinal("idsetting")).ToString());
                    }
                    drAPR.Close();
                    try
                    {
                        // With commitRollback true the method manages its own transaction.
                        // deleteProtocol and updateProtocol pass false so the deletions join their
                        // open transaction.
                        if (commitRollback)
                            startTransaction();
                        // Delete the APRs trad fields
                        foreach (string aprID in aprsIDs)
                        {
                            // For each collected setting id, only its TRAD_SETTING row with
                            // language 'EN' is removed.
                            query = "DELETE FROM TRAD_SETTING WHERE fk_idsetting='" + aprID + "' AND fk_idlanguage='EN';";
                            using (NpgsqlCommand cmdSettings = new NpgsqlCommand(query, this.myConnection))
                            {
                                this.getExecuteNonQuery(cmdSettings);
                                this.saveQuery(query);
                            }
                        }
                        // ...deleting the APRs themselves
                        query = "DELETE FROM SETTING WHERE fk_idprotocol='" + id + "';";
                        using (NpgsqlCommand cmdSettings = new NpgsqlCommand(query, this.myConnection))
                        {
                            this.getExecuteNonQuery(cmdSettings);
                            this.saveQuery(query);
                        }
                        if (commitRollback)
                            commitTransaction();
                    }
                    catch (Exception exc)
                    {
                        // When the caller owns the transaction, nothing is rolled back here. The
                        // DBException reaches the caller's catch, which rolls back instead.
                        if (commitRollback)
                            rollbackTransaction();
                        throw new DBException(PlatinumTools.getEntireExceptionMessage(exc));
                    }
                }
            }
        }

        // ---------------- [ Protocol Update ] -----------------
        /// <summary>
        /// Update a protocol.
        /// 
        /// First,  the program check if the protocol can be added.
        /// Then, try the next operations :
        /// - Update the protocol with its values
        /// Then, fill its settings
        /// </summary>
        /// <param name="proto">The protocol to update</param>
        /// <exception cref="System.Exception">Generic exception, in case of incorrect datas format</exception>
        public void updateProtocol(APRProtocol proto)
        {
            // Slave consoles skip the update silently, and a false database status does the same
            // on the next check.
            if (myApp.settings.multiconsoleMode == null || myApp.settings.multiconsoleMode != PlatinumIDs.MulticlientsModes.SlaveConsole)
            {
                if ((myApp.getDatabaseStatus() == null) || Convert.ToBoolean(myApp.getDatabaseStatus()))
                {
                    // If canAddThisProtocol rejects the protocol, a plain Exception is thrown
                    // before any transaction starts, so there is nothing to roll back.
                    if (canAddThisProtocol(proto))
                    {
                        try
                        {
                            // Let's retrieve some variables
                            int id = proto.id;
                            // A null body part is written as an empty string, and
                            // getAPRProtocolHashset reads an empty value back as null.
                            if (proto.bodyPartIdBelongsTo == null)
                                proto.bodyPartIdBelongsTo = "";
                            // transaction start
                            startTransaction();
                            // Update
                            string query = "UPDATE PROTOCOL SET fk_idbodypart='" + escapeSQLQuotes(proto.bodyPartIdBelongsTo) +
                                           "',fk_geneid='" + proto.examContext.geneID +
                                           "', fk_idimager='" + PlatinumIDs.PlatinumImagers.getDatabaseImager(proto.examContext.myImager) +
                                           "', fk_idtablemode='" + PlatinumIDs.PlatinumModes.getDatabaseMode(proto.examContext.tableMode) +
                                           "', fk_idlaterality='" + escapeSQLQuotes(proto.laterality) +
                                           "' WHERE idprotocol='" + id + "'; ";
                            using (NpgsqlCommand cmd = new NpgsqlCommand(query, this.myConnection))
                            {
                                this.getExecuteNonQuery(cmd);
                                this.saveQuery(query);
                            }

                            // The multilingual fields
                            query = "UPDATE TRAD_PROTOCOL SET name='" + escapeSQLQuotes(proto.englishName) + "' WHERE fk_idprotocol='" + id + "' AND fk_idlanguage='EN';";
                            using (NpgsqlCommand cmd = new NpgsqlCommand(query, this.myConnection))
                            {
                                this.getExecuteNonQuery(cmd);
                                this.saveQuery(query);
                            }

                            // Update settings
                            deleteSettingsByProtocol(id, false);
                            fillSettings(proto, id);
                            commitTransaction();

                            Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | PlatinumDataConnection | Control | updateProtocol(" + proto.id + ")");
                        }
                        catch (Exception exc)
                        {
                            // The rollback undoes the PROTOCOL and TRAD_PROTOCOL updates together
                            // with any partial setting replacement.
                            rollbackTransaction();
                            throw new DBException(PlatinumTools.getEntireExceptionMessage(exc));
                        }
                    }
                    else
                    {
                        throw new Exception("Unable to update protocol");
                    }
                }
            }
        }

        // ---------------- [ Add Protocol ] -----------------
        /// <summary>
        /// Add a protocol.
        /// </summary>
        /// <param name="proto">The protocol to add</param>
        public void addProtocol(APRProtocol proto)
        {
            // The public overload always asks the private one to start, commit and roll back its
            // own transaction.
            addProtocol(proto, true);
        }

        /// <summary>
        /// Add a protocol.
        /// The program will try first to get a valid Protocol ID to use.
        /// Then, it tries to :
        /// - Insert the protocol
        /// - Insert its English name
        /// - Fill its settings
        /// If it's OK for all these operations, the transaction is committed, otherwise it's rollbacked
        /// </summary>
        /// <param name="proto">The protocol to add</param>
        /// <param name="useTransactions">If true transaction{commit, rollback} will be made, else you'll have to manage it by yourself</param>
        private void addProtocol(APRProtocol proto, bool useTransactions)
        {
            if (myApp.settings.multiconsoleMode == null || myApp.settings.multiconsoleMode != PlatinumIDs.MulticlientsModes.SlaveConsole)
            {
                if ((myApp.getDatabaseStatus() == null) || Convert.ToBoolean(myApp.getDatabaseStatus()))
                {
                    try
                    {
                        // The new id is drawn from protocol_sequence before the transaction
                        // starts, and -1 is treated as failure. The new rows use tmpProtoId, and
                        // proto.id is neither read nor changed here.
                        int tmpProtoId = this.getNextSequenceValue("protocol_sequence");
                        if (tmpProtoId != -1)
                        {
                            if (useTransactions)
                            {
                                startTransaction();
                            }
                            // Insert into protocol first
                            if (proto.bodyPartIdBelongsTo == null)
                                proto.bodyPartIdBelongsTo = "";
                            string query = "INSERT INTO PROTOCOL (idprotocol, fk_idbodypart, " +
                                           "fk_idlaterality, fk_idtablemode, fk_idimager, " +
                                           "fk_geneid) VALUES ('" + tmpProtoId + "', '" + escapeSQLQuotes(proto.bodyPartIdBelongsTo) +
                                           "', '" + escapeSQLQuotes(proto.laterality) + "', '" +
                                           PlatinumIDs.PlatinumModes.getDatabaseMode(proto.examContext.tableMode) +
                                           "', '" + PlatinumIDs.PlatinumImagers.getDatabaseImager(proto.examContext.myImager) +
                                           "', '" + proto.examContext.geneID + "');";
                            using (NpgsqlCommand cmd = new NpgsqlCommand(query, this.myConnection))
                            {
                                this.getExecuteNonQuery(cmd);
                                this.saveQuery(query);
                            }

                            // Now insert into TRAD_PROTOCOL
                            query = "INSERT INTO TRAD_PROTOCOL (fk_idlanguage, fk_idprotocol, " +
                                            "name) VALUES ('EN', '" + tmpProtoId +
                                           "', '" + escapeSQLQuotes(proto.englishName) + "');";
                            using (NpgsqlCommand cmd = new NpgsqlCommand(query, this.myConnection))
                            {
                                this.getExecuteNonQuery(cmd);
                                this.saveQuery(query);
                            }
                            // --------- Now it's time to fill the settings ---------
                            fillSettings(proto, tmpProtoId);
                            if (useTransactions)
                            {
                                commitTransaction();
                            }
                        }
                        else
                        {
                            // The sequence failure is thrown inside the try, so it reaches the
                            // caller wrapped in a DBException like any other error.
                            throw new Exception("Problem with protocol sequence!");
                        }
                    }
                    catch (Exception exc)
                    {
                        // With useTransactions false nothing is rolled back here, and the caller
                        // that owns the transaction must roll it back.
                        if (useTransactions)
                        {
                            rollbackTransaction();
                        }
                        throw new DBException(PlatinumTools.getEntireExceptionMessage(exc));
                    }
                }
            }
        }

        /// <summary>
        /// Doubles the single quotes of a text value pasted into a query
        /// </summary>
        /// <param name="value">The text value</param>
        /// <returns>The escaped text value</returns>
        private static string escapeSQLQuotes(string value)
        {
            // Each single quote is doubled so the text can sit inside a quoted SQL literal, e.g.
            // knee's becomes knee''s. Null stays null, and concatenating null yields '' in the
            // query.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Fills the protocol's settings
        /// </summary>
        /// <param name="protocol">The entire protocol</param>
        /// <param name="protocolID">The protocol's ID</param>
        private void fillSettings(APRProtocol protocol, int protocolID)
        {
            // Only the SlaveConsole check is done here. Callers have already checked the database
            // status and opened the transaction.
            if (myApp.settings.multiconsoleMode == null || myApp.settings.multiconsoleMode != PlatinumIDs.MulticlientsModes.SlaveConsole)
            {
                // One sequence value is drawn before the loop and another at the end of each
                // iteration. Three settings therefore draw four values, and zero settings draw one
                // value and insert nothing.
                int tmpAPRId = this.getNextSequenceValue("setting_sequence");
                if (tmpAPRId != -1)
                {
                    foreach (APR apr in protocol.settings)
                    {
                        // The SQLAPR fields are pasted into the statement without added quotes, so
                        // each must already be a complete SQL literal such as a quoted string, a
                        // number or NULL.
                        SQLAPR aprSQL = getSQLTranslation(apr);
                        string query = "";
                        // Insert into APR
                        if((apr.mode==null)||apr.mode.Equals("OFF"))
                            query = "INSERT INTO SETTING (idsetting, tensionval, intensityval, aeclock, " +
                                                "opacitydensity, exposuretime, leftaecenabled, centeraecenabled, " +
                                                "rightaecenabled," +
                                                "  fk_idviewposition, fk_idpatientposition, fk_idfocalspot, " +
                                                "fk_idpatienttype, fk_idprotocol, " +
                                                " fk_idtensionunit, fk_idintensityunit, fk_idexposuretechnique, " +
                                                "fk_idfilmscreen, fk_idtimeunit, " +
                                                " fk_idtablesetting, crossval, longval, gridneeded, " +
                                                "fk_iddistanceunit, masval, fk_idcolfilter, " +
                                                " irisval, collimatorautomode," +
                                                "  scanangle, scanlength, scaninterval, nbscan, initialtod, tomofocal) VALUES ('" + tmpAPRId +
                                               "', " + aprSQL.kV + ", " + aprSQL.mA + ", " +
                                               "'false', " + aprSQL.opacityDensity + ", " + aprSQL.ms + ", " +
                                               aprSQL.leftAECEnabled + ", " + aprSQL.centerAECEnabled + ", " + aprSQL.rightAECEnabled + ", " +
                                               aprSQL.viewPosition + ", " + aprSQL.patientPosition + ", " +
                                               aprSQL.focalSpot + ", " + aprSQL.patientType + ", '" + protocolID +
                                               "', 'kV', " + "'mA', " + aprSQL.exposureTechnique + ", " +
                                               aprSQL.filmScreen + ", 'ms', " +
                                               aprSQL.tableAPRid + ", " + aprSQL.collimatorYAperture + ", " +
                                               aprSQL.collimatorXAperture + ", " + aprSQL.gridPresence + ", " +
                                               "'mm', " + aprSQL.mas + ", " + aprSQL.collimatorFilter + ", " +
                                               aprSQL.collimatorIris + ", " + aprSQL.collimatorAutomaticMode + ", " +
                                               aprSQL.scanAngle + ", " + aprSQL.scanLength + ", " +
                                               aprSQL.scanInterval + ", " + aprSQL.nbScans + ", " + aprSQL.initialTOD +
                                               ", " + aprSQL.tomofocal + ");";
                        else
                            query = "INSERT INTO SCOPY_SETTING (idsetting, tensionval, intensityval, aeclock, " +
                                                "opacitydensity, exposuretime, leftaecenabled, centeraecenabled, " +
                                                "rightaecenabled," +
                                                "  fk_idviewposition, fk_idpatientposition, fk_idfocalspot, " +
                                                "fk_idpatienttype, fk_idprotocol, " +
                                                " fk_idtensionunit, fk_idintensityunit, fk_idexposuretechnique, " +
                                                "fk_idfilmscreen, fk_idtimeunit, " +
                                                " pulseperseconds, fk_idscopymode, fk_idscopyabs, fk_idmagnification, " +
                                                "fk_idabscurve, fk_idradcurve, " +
                                                " fk_iddoselevel, fk_idtablesetting, crossval, longval, gridneeded, " +
                                                "fk_iddistanceunit,  fkv, fma, masval, fk_idcolfilter, irisval, collimatorautomode, " +
                                                " scanangle, scanlength, scaninterval, nbscan, initialtod, tomofocal) VALUES ('" + tmpAPRId +
                                               "', " + aprSQL.kV + ", " + aprSQL.mA + ", " +
                                               "'false', " + aprSQL.opacityDensity + ", " + aprSQL.ms + ", " +
                                               aprSQL.leftAECEnabled + ", " + aprSQL.centerAECEnabled + ", " + aprSQL.rightAECEnabled + ", " +
                                               aprSQL.viewPosition + ", " + aprSQL.patientPosition + ", " +
                                               aprSQL.focalSpot + ", " + aprSQL.patientType + ", '" + protocolID +
                                               "', 'kV', " + "'mA', " + aprSQL.exposureTechnique + ", " +
                                               aprSQL.filmScreen + ", 'ms', " + aprSQL.PPS +
                                               ", " + aprSQL.mode + ", " + aprSQL.ABS + ", " + aprSQL.mag + ", " +
                                               aprSQL.curveABS + ", " + aprSQL.curveRAD + ", " + aprSQL.doseLevel + ", " +
                                               aprSQL.tableAPRid + ", " + aprSQL.collimatorYAperture + ", " +
                                               aprSQL.collimatorXAperture + ", " + aprSQL.gridPresence + ", " +
                                               "'mm', " + aprSQL.fKv + ", " + aprSQL.fMa + ", " + aprSQL.mas + ", " + aprSQL.collimatorFilter
                                               + ", " + aprSQL.collimatorIris + ", " + aprSQL.collimatorAutomaticMode + ", " +
                                                aprSQL.scanAngle + ", " + aprSQL.scanLength + ", " +
                                               aprSQL.scanInterval + ", " + aprSQL.nbScans + ", " + aprSQL.initialTOD +
                                               ", " + aprSQL.tomofocal + ");";
                        // Whichever INSERT was chosen is run and then recorded through saveQuery.
                        using (NpgsqlCommand cmd = new NpgsqlCommand(query, this.myConnection))
                        {
                            this.getExecuteNonQuery(cmd);
                            this.saveQuery(query);
                        }

                        // Fill the ENGLISH TRAD_SETTING
                        query = "INSERT INTO TRAD_SETTING (fk_idlanguage, fk_idsetting, bodypositiondetails) " +
                                    "VALUES ('EN', '" + tmpAPRId + "', " + aprSQL.patientPositionDetails + ");";
                        using (NpgsqlCommand cmd = new NpgsqlCommand(query, this.myConnection))
                        {
                            this.getExecuteNonQuery(cmd);
                            this.saveQuery(query);
                        }

                        // The next id is drawn here, so the following iteration inserts under a
                        // new idsetting.
                        tmpAPRId = this.getNextSequenceValue("setting_sequence");
                    }
                }
                else
                {
                    // This is raised only when the first setting_sequence value is -1. The calling
                    // method's catch wraps it and rolls back its transaction.
                    throw new Exception("Problem with protocol sequence!");
                }
            }
        }

        // ---------------- [ Get Protocols ] -----------------
        /// <summary>
        /// Get the visible protocols by body parts
        /// </summary>
        /// <param name="bodyParts">Body parts array to match</param>
        /// <returns>The protocols hashset</returns>
        public Protocols getVisibleOrphaneProtocolsByBodyParts(HashSet<string> bodyParts)
        {
            // An empty Protocols is returned when the database status is false or when no body
            // parts are given.
            Protocols protos = new Protocols();
            if ((myApp.getDatabaseStatus() == null) || Convert.ToBoolean(myApp.getDatabaseStatus()))
            {
                // cond is null for an empty bodyParts set, and the query is then skipped.
                string cond = buildBodyPartsSQLQuery("fk_idbodypart", bodyParts);

                if (cond != null) // I.E, if I send no body part
                {
                    // This returns protocols of the given body parts that are not linked through
                    // CORRESPONDS to any procedure of those same body parts. With bodyParts {A}, a
                    // type-A protocol linked only to a type-B procedure is returned, while one
                    // linked to a type-A procedure is excluded.
                    using (NpgsqlCommand loadProtocols = new NpgsqlCommand("select * from protocol, trad_protocol "
                                                            + cond + " AND protocol.idprotocol=trad_protocol.fk_idprotocol" +
                                                            " AND idprotocol NOT IN (select fk_idprotocol from corresponds where fk_idprocedure in (SELECT idprocedure FROM procedure "
                                                            + buildBodyPartsSQLQuery("fk_bodypart", bodyParts) + ")) ORDER BY name;", this.myConnection))
                    {
                        // fillProtocolHashset closes this reader on both success and failure, and
                        // it builds Protocol objects without settings.
                        NpgsqlDataReader drProtocol = this.getExecuteReader(loadProtocols);
                        fillProtocolHashset(drProtocol, protos);
                    }
                }
            }
            return protos;
        }

        /// <summary>
        /// Get all the Orphane Protocols
        /// </summary>
        /// <param name="bodyParts">Body parts array to match</param>
        /// <returns>A Protocols set containing the orphaned protocols</returns>
        public Protocols getAllOrphaneProtocolsByBodyParts(HashSet<string> bodyParts)
        {
            Protocols protos = new Protocols();
            if ((myApp.getDatabaseStatus() == null) || Convert.ToBoolean(myApp.getDatabaseStatus()))
            {
                // The body-part filter works as in the visible variant, but any protocol
                // referenced anywhere in CORRESPONDS is excluded, whatever the linked procedure's
                // body part.
                string cond = buildBodyPartsSQLQuery("fk_idbodypart", bodyParts);
                if (cond != null) // I.E, if I send no body part
                {
                    using (NpgsqlCommand loadTradProtocol = new NpgsqlCommand("SELECT * FROM PROTOCOL, TRAD_PROTOCOL " +
                                                                cond + " AND protocol.idprotocol=trad_protocol.fk_idprotocol" +
                                                                " AND idprotocol NOT IN (select fk_idprotocol from corresponds) ORDER BY name", this.myConnection))
                    {
                        NpgsqlDataReader drTradProto = this.getExecuteReader(loadTradProtocol);
                        fillProtocolHashset(drTradProto, protos);
                    }
                }
            }
            return protos;
        }

        /// <summary>
        /// Build a dynamic query Where Fields In Array.
        /// I.E : If I give to him "fk_idbodypart", {"abdomen", "soleil"}, it will
        /// return ==> " WHERE fk_idbodypart='abdomen' OR fk_idbodypart='soleil' "
        /// </summary>
        /// <param name="idName">Field's name that will be in the query</param>
        /// <param name="bodyParts">Fields values and iteration that will determine
        ///                         the total number of 'OR fieldName=val' present in the query.</param>
        /// <returns>The dynamically built query.</returns>
        private static string buildBodyPartsSQLQuery(string idName, HashSet<string> bodyParts)
        {
            // For ("fk_idbodypart", {"knee","hand"}) the result is WHERE (fk_idbodypart='knee' OR
            // fk_idbodypart='hand'). The parentheses keep the ORs grouped, so the ANDs the callers
            // append apply to every alternative.
            string orig = "WHERE (" + idName + "='";
            string query = orig;
            foreach (string part in bodyParts)
            {
                // The first value is detected by the query still equaling orig. It only closes the
                // open quote, and later values add an OR clause.
                if (query.Equals(orig))
                {
                    query += escapeSQLQuotes(part) + "'";
                }
                else
                {
                    query += " OR " + idName + "='" + escapeSQLQuotes(part) + "'";
                }
            }
            // If no value was appended the prefix is unchanged, so an empty set returns null
            // instead of a dangling WHERE.
            if (query.Equals(orig))
            {
                return null;
            }
            // The returned text has no leading space, so callers place a space before
            // concatenating it.
            query += ")";
            return query;
        }

        /// <summary>
        /// Fills a Protocols set from the database thanks to a NpgsqlDataReader.
        /// </summary>
        /// <param name="dr">The NpgsqlDataReader that reads our query</param>
        /// <param name="ret">The protocols set to fill</param>
        private static void fillProtocolHashset(NpgsqlDataReader dr, Protocols ret)
        {
            // The reader is closed on both the normal and the failure path, so callers do not
            // close it themselves.
            try
            {
                while (dr.Read())
                {
                    // Convert.ToInt16 limits ids to 32767. A larger idprotocol throws
                    // OverflowException, which the catch turns into a DBException.
                    int id = Convert.ToInt16(dr.GetValue(dr.GetOrdinal("idprotocol")));
                    string bodyPartId = null; // Could potentially be null  so we check it
                    string rawReadId = dr.GetValue(dr.GetOrdinal("fk_idbodypart")).ToString();
                    if (!String.IsNullOrEmpty(rawReadId))
                    {
                        bodyPartId = rawReadId;
                    }
                    string laterality = dr.GetValue(dr.GetOrdinal("fk_idlaterality")).ToString();
                    string geneID = dr.GetValue(dr.GetOrdinal("fk_geneid")).ToString();
                    string mode = dr.GetValue(dr.GetOrdinal("fk_idtablemode")).ToString();
                    string imager = dr.GetValue(dr.GetOrdinal("fk_idimager")).ToString();
                    string name = dr.GetValue(dr.GetOrdinal("name")).ToString();

                    // Here the gene id is parsed with Convert.ToInt32, and a Protocol is built
                    // from id, body part, exam context, laterality and name only, with no settings
                    // loaded.
                    Protocol proto = new Protocol(id, bodyPartId, new ImagerExamID(new WorkstationID(
                        Convert.ToInt32(geneID), PlatinumIDs.PlatinumModes.getMode(mode)), PlatinumIDs.PlatinumImagers.getImager(imager)), laterality, name);
                    ret.Add(proto);
                }
                dr.Close();
            }
            catch (Exception exc)
            {
                dr.Close();
                // The prefix and the exception text are joined with no separator between them.
                throw new DBException("Unable to get protocols hashset!" + PlatinumTools.getEntireExceptionMessage(exc));
            }
        }

        /// <summary>
        /// Retrieve the protocols that correspond to a procedure
        /// </summary>
        /// <param name="proc">The procedure used as search parameter</param>
        /// <returns>A Protocols set</returns>
        public Protocols getVisibleProtocols(Procedure proc)
        {
            Protocols protos = new Protocols();

            if ((myApp.getDatabaseStatus() == null) || Convert.ToBoolean(myApp.getDatabaseStatus()))
            {
                // Protocols are selected through CORRESPONDS for the procedure's myId and ordered
                // by sequenceorder. The rows are passed to fillProtocolHashset in that order.
                using (NpgsqlCommand loadProtocols = new NpgsqlCommand("SELECT * FROM PROTOCOL, TRAD_PROTOCOL, CORRESPONDS " +
                                                       "WHERE protocol.idprotocol=trad_protocol.fk_idprotocol AND " +
                                                       "protocol.idprotocol=corresponds.fk_idprotocol AND fk_idprocedure='" + proc.myId + "'" +
                                                       " ORDER BY sequenceorder;", this.myConnection))
                {
                    NpgsqlDataReader drProtocol = this.getExecuteReader(loadProtocols);
                    fillProtocolHashset(drProtocol, protos);
                }
            }
            return protos;
        }
    }
}
