/*
 * Writes workstation and procedure edits to a PostgreSQL database through Npgsql. Each SQL
 * statement is built as a string, run on the shared myConnection, and then passed to saveQuery.
 * The public entry points first check that the multiconsole mode setting is not 2 and that the
 * database status is null or true. Checks such as reference counts, duplicate-ID lookups and
 * patient-position rules run before startTransaction, and all writes run between startTransaction
 * and commitTransaction, with rollbackTransaction on failure. The private addWS and addProc take a
 * flag so a caller that already holds a transaction can reuse them without sending a second BEGIN.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Npgsql;
using System.Windows;
using System.Data;

namespace PlatinumView
{
    public partial class PlatinumDataConnection : IDisposable
    {
        #region private
        /// <summary>
        /// Takes a FilmScreens object from PlatinumTools.getFilmScreensInstance, gives its three
        /// entries the values FS_1, FS_2 and FS_3, and marks each one as selectable. It is static
        /// and touches no connection state.
        /// </summary>
        public static FilmScreens getGenFilmScreens()
        {
            FilmScreens genFilmScreens = PlatinumTools.getFilmScreensInstance();

            genFilmScreens.FS1.value = "FS_1";
            genFilmScreens.FS1.canBeSelected = true;
            genFilmScreens.FS2.value = "FS_2";
            genFilmScreens.FS2.canBeSelected = true;
            genFilmScreens.FS3.value = "FS_3";
            genFilmScreens.FS3.canBeSelected = true;

            return genFilmScreens;
        }

        private static string escapeLiteral(object value)
        {
            // Concatenating with an empty string turns null into empty text and any other value
            // into its ToString text. Each single quote is then doubled so the text can sit inside
            // a single-quoted SQL literal, for example O'Brien becomes O''Brien.
            return ("" + value).Replace("'", "''");
        }
        #endregion private
        
        /// <summary>
        /// Removes the workstation with the given gene ID and table mode, together with its
        /// imager_exams rows, but only when no protocol row and no procedure row still refers to
        /// it. When the mode or database-status guard fails, the method returns without doing
        /// anything.
        /// </summary>
        public void deleteWorkstation(WorkstationID id)
        {
            if (myApp.settings.multiconsoleMode != 2)
            {
                if (myApp.getDatabaseStatus() == null || Convert.ToBoolean(myApp.getDatabaseStatus()))
                {
                    string query;
                    NpgsqlCommand cmd;
                    NpgsqlDataReader result;

                    // Counts protocol rows that reference this workstation. A non-zero count
                    // throws before any transaction is opened, so nothing has been written when
                    // the DBException leaves.
                    query = "SELECT count(*) FROM protocol WHERE fk_geneid='" + escapeLiteral(id.geneID) + "' AND fk_idtablemode='" + PlatinumIDs.PlatinumModes.getDatabaseMode(id.tableMode) + "';";
                    using (cmd = new NpgsqlCommand(query, myConnection))
                    {
                        result = getExecuteReader(cmd);
                        // count(*) returns exactly one row, so a single Read positions on it. The
                        // reader is closed before the next command is issued on the same
                        // connection, because the using block disposes only the command.
                        result.Read();
                        int nb = Convert.ToInt32(result.GetValue(0).ToString());
                        result.Close();
                        if (nb != 0)
                        {
                            throw new DBException("This workstation cannot be deleted because it's used by some APR.");
                        }
                    }

                    // Same blocking check, this time against the procedure table.
                    query = "SELECT count(*) FROM procedure WHERE fk_geneid='" + escapeLiteral(id.geneID) + "' AND fk_idtablemode='" + PlatinumIDs.PlatinumModes.getDatabaseMode(id.tableMode) + "';";
                    using (cmd = new NpgsqlCommand(query, myConnection))
                    {
                        result = getExecuteReader(cmd);
                        result.Read();
                        int nb = Convert.ToInt32(result.GetValue(0).ToString());
                        result.Close();
                        if (nb != 0)
                        {
                            throw new DBException("This workstation cannot be deleted because it's used by some procedures.");
                        }
                    }

                    try
                    {
                        // The database form of the table mode is computed once and reused by both
                        // deletes.
                        string db_mode = PlatinumIDs.PlatinumModes.getDatabaseMode(id.tableMode);
                        startTransaction();
                        // The imager_exams rows keyed by this mode and gene ID are deleted first,
                        // then the workstation row. Both run inside one transaction, so a failure
                        // in either leaves both tables as they were.
                        query = "DELETE FROM IMAGER_EXAMS WHERE fk_idtablemode='" + db_mode + "' AND fk_geneid='" + escapeLiteral(id.geneID) + "'; ";
                        using (var deleteCmd = new NpgsqlCommand(query, myConnection))
                        {
                            getExecuteNonQuery(deleteCmd);
                            saveQuery(query);
                        }

                        query = "DELETE FROM WORKSTATION WHERE geneid='" + escapeLiteral(id.geneID) + "' AND fk_idtablemode='" + db_mode + "';";
                        using (var deleteCmd = new NpgsqlCommand(query, myConnection))
                        {
                            getExecuteNonQuery(deleteCmd);
                            saveQuery(query);
                        }
                        commitTransaction();
                        // The trace is written only after a successful commit and records the gene
                        // ID and table mode with a millisecond timestamp.
                        Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | PlatinumDataConnection | Control | deleteWorkstation(geneID=" + id.geneID + ", tableMode=" + id.tableMode + ")");
                    }
                    catch (Exception e)
                    {
                        // Any failure, including one raised by startTransaction itself, is rolled
                        // back and rethrown as a DBException built from
                        // PlatinumTools.getEntireExceptionMessage.
                        rollbackTransaction();
                        throw new DBException(PlatinumTools.getEntireExceptionMessage(e));
                    }
                }
            }
        }

        /// <summary>
        /// For a stitching procedure (non-null stitchingContext), loads the settings of every
        /// associated protocol and requires every APR across all of them to share one
        /// patientPosition. The first mismatch throws a DBException. For example, positions A, A, B
        /// throw when B is reached. Non-stitching procedures load nothing and pass, and the method
        /// returns true whenever it does not throw.
        /// </summary>
        private bool canAddThisProcedure(ToEnterProcedure proc)
        {
            if (proc.stitchingContext != null)
            {
                // A null value means no APR has been seen yet, so the first APR only records its
                // position.
                string position = null;

                foreach (var proto in proc.associatedProtocols)
                {
                    // Only the first entry returned for each protocol is checked. First() throws
                    // InvalidOperationException if getProtocolSettings returns no entries.
                    APRProtocol loaded_proto = getProtocolSettings(proto).First();
                    foreach (APR apr in loaded_proto.settings)
                    {
                        // Equals compares against the previous APR, which may belong to an earlier
                        // protocol, so the rule spans the whole procedure and not just one
                        // protocol.
                        if (position != null && !position.Equals(apr.patientPosition))
                        {
                            throw new DBException("Protocols included in a stitching procedure must have the same patient positions.");
                        }
                        position = apr.patientPosition;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Applies the same patient-position rule as the overload above, but reads the protocols
        /// from an existing Procedure's myProtocols; updateProcedure calls this version.
        /// </summary>
        private bool canAddThisProcedure(Procedure proc)
        {
            if (proc.stitchingContext != null)
            {
                string position = null;

                foreach (var proto in proc.myProtocols)
                {
                    APRProtocol loaded_proto = getProtocolSettings(proto).First();
                    foreach (APR apr in loaded_proto.settings)
                    {
                        if (position != null && !position.Equals(apr.patientPosition))
                        {
                            throw new DBException("Protocols included in a stitching procedure must have the same patient positions.");
                        }
                        position = apr.patientPosition;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// First reduces the protocol's APRs to one shared patient position, or null if they
        /// differ. Then, for every stitching procedure that uses this protocol, it requires that
        /// shared position to exist and to equal the position of the first APR of that procedure's
        /// first protocol. Non-stitching procedures impose nothing, and the method returns true
        /// unless it throws.
        /// </summary>
        private bool canAddThisProtocol(APRProtocol proto)
        {
            // An empty settings list also leaves this null, which fails the check below for any
            // stitching procedure.
            string current_position = null;
            foreach (APR apr in proto.settings)
            {
                if (current_position != null && !current_position.Equals(apr.patientPosition))
                {
                    // Mixed positions reset the value to null and stop the scan. The loop below
                    // treats null as "no single position" and rejects it only when a stitching
                    // procedure uses this protocol.
                    current_position = null;
                    break;
                }
                current_position = apr.patientPosition;
            }

            Procedures procs = getProceduresByProtocolID(proto.id);
            foreach (Procedure proc in procs)
            {
                if (proc.stitchingContext != null)
                {
                    if (current_position == null)
                    {
                        throw new DBException("This protocol is included in a stitching procedure. The same patient position must be defined for each patient size.");
                    }

                    // Only the first APR of the first protocol in the procedure is used as the
                    // reference, which relies on all protocols in a stitching procedure sharing
                    // one position. For example, a current position "X" against a reference "Y"
                    // throws.
                    Protocol stitch_proto = proc.myProtocols.First();
                    APRProtocol db_stitch_proto = getProtocolSettings(stitch_proto).First();
                    APR stitch_proto_apr = db_stitch_proto.settings.First();

                    if (!current_position.Equals(stitch_proto_apr.patientPosition))
                    {
                        throw new DBException("This protocol is included in a stitching procedure. Patient positions must be the same for all protocols included in the procedure.");
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Takes one of three paths. If neither the ID nor the imager set changes, only the
        /// resourceID column is updated. If the gene ID or table mode changes, the workstation is
        /// replaced by a new row. Otherwise, only the imager_exams rows are adjusted. The last two
        /// paths run validation first and then write inside one transaction.
        /// </summary>
        public void updateWorkstation(WorkstationsImagerPair wanted, WorkstationsImagerPair oldOne)
        {
            if (myApp.settings.multiconsoleMode != 2)
            {
                if (myApp.getDatabaseStatus() == null || Convert.ToBoolean(myApp.getDatabaseStatus()))
                {
                    // SetEquals compares the imager sets regardless of order. When everything but
                    // the resource ID matches, the single UPDATE is sent without starting a
                    // transaction.
                    if (wanted.workstation.myID.Equals(oldOne.workstation.myID) && wanted.availableImagers.SetEquals(oldOne.availableImagers))
                    {
                        String query = "UPDATE WORKSTATION SET resourceID='" + escapeLiteral(wanted.workstation.myResourceId) + "' WHERE geneid='" + escapeLiteral(wanted.workstation.myID.geneID) + "' AND fk_idtablemode='" + PlatinumIDs.PlatinumModes.getDatabaseMode(wanted.workstation.myID.tableMode) + "';";
                        using (var deleteCmd = new NpgsqlCommand(query, myConnection))
                        {
                            getExecuteNonQuery(deleteCmd);
                            saveQuery(query);
                        }
                    }
                    else
                    {
                        // Validation can throw before BEGIN is sent, so this flag lets the
                        // DBException handler roll back only when a transaction is actually open.
                        bool transactionStarted = false;
                        try
                        {
                            // Finding a row under the wanted ID is an error only when the ID is
                            // changing. With an unchanged ID, the row found is the workstation
                            // itself.
                            Workstation checkExists = this.getWorkstationByID(wanted.workstation.myID);
                            if (checkExists != null && !oldOne.workstation.myID.Equals(wanted.workstation.myID))
                            {
                                throw new DBException("A workstation with current geneID and table mode already exists.");
                            }

                            // Checks each distinct imager used by protocols of the old
                            // workstation. If the ID changes, any such protocol blocks the update;
                            // otherwise each imager must still be in the wanted set. For example,
                            // with old imagers {1,2} and wanted {1}, a protocol on imager 2
                            // throws.
                            string query = "SELECT DISTINCT fk_idimager FROM protocol WHERE fk_geneid='" + escapeLiteral(oldOne.workstation.myID.geneID) + "' AND fk_idtablemode='" + PlatinumIDs.PlatinumModes.getDatabaseMode(oldOne.workstation.myID.tableMode) + "';";
                            using (var cmd = new NpgsqlCommand(query, myConnection))
                            {
                                var result = getExecuteReader(cmd);

                                while (result.Read())
                                {
                                    // getImager maps the stored imager value back to the int key
                                    // used by availableImagers, so Contains can compare them.
                                    string imager = result.GetValue(result.GetOrdinal("fk_idimager")).ToString();

                                    if (wanted.workstation.myID.geneID != oldOne.workstation.myID.geneID || wanted.workstation.myID.tableMode != oldOne.workstation.myID.tableMode || !wanted.availableImagers.Contains(PlatinumIDs.PlatinumImagers.getImager(imager)))
                                    {
                                        // The reader is closed explicitly before throwing, because
                                        // leaving the using block disposes only the command.
                                        result.Close();
                                        throw new DBException("This workstation cannot be updated because it's used by some protocols.");
                                    }
                                }
                                result.Close();
                            }

                            // Applies the same rule to procedures that reference the old
                            // workstation, each one being checked against the wanted ID and imager
                            // set.
                            query = "SELECT DISTINCT fk_idimager FROM procedure WHERE fk_geneid='" + escapeLiteral(oldOne.workstation.myID.geneID) + "' AND fk_idtablemode='" + PlatinumIDs.PlatinumModes.getDatabaseMode(oldOne.workstation.myID.tableMode) + "';";
                            using (var cmd = new NpgsqlCommand(query, myConnection))
                            {
                                var result = getExecuteReader(cmd);

                                while (result.Read())
                                {
                                    string imager = result.GetValue(result.GetOrdinal("fk_idimager")).ToString();

                                    if (wanted.workstation.myID.geneID != oldOne.workstation.myID.geneID || wanted.workstation.myID.tableMode != oldOne.workstation.myID.tableMode || !wanted.availableImagers.Contains(PlatinumIDs.PlatinumImagers.getImager(imager)))
                                    {
                                        result.Close();
                                        throw new DBException("This workstation cannot be updated because it's used by some procedures.");
                                    }
                                }
                                result.Close();
                            }

                            // Writes begin only after both reference checks have passed.
                            startTransaction();
                            transactionStarted = true;

                            // Update workstation != Update imagers
                            if (wanted.workstation.myID.geneID != oldOne.workstation.myID.geneID || wanted.workstation.myID.tableMode != oldOne.workstation.myID.tableMode)
                            {
                                // Create new workstation
                                addWS(wanted.workstation, false, wanted.availableImagers);
                                // Delete old workstation
                                query = "DELETE FROM IMAGER_EXAMS WHERE fk_idtablemode='" + PlatinumIDs.PlatinumModes.getDatabaseMode(oldOne.workstation.myID.tableMode) + "' AND fk_geneid='" + escapeLiteral(oldOne.workstation.myID.geneID) + "'; ";
                                // Reached only when nothing references the old ID. addWS was
                                // called with useTransactions false, so its insert of the new
                                // workstation and imagers shares this transaction. The two deletes
                                // of the old rows go out as one multi-statement command.
                                query += "DELETE FROM WORKSTATION WHERE geneid='" + escapeLiteral(oldOne.workstation.myID.geneID) + "' AND fk_idtablemode='" + PlatinumIDs.PlatinumModes.getDatabaseMode(oldOne.workstation.myID.tableMode) + "';";
                                using (var deleteCmd = new NpgsqlCommand(query, myConnection))
                                {
                                    getExecuteNonQuery(deleteCmd);
                                    saveQuery(query);
                                }
                            }
                            // No workstation update -> only imagers update
                            else
                            {
                                // Except yields set differences, evaluated lazily in the loops
                                // below. For example, old {1,2} and wanted {2,3} give add {3} and
                                // remove {1}.
                                IEnumerable<int> imagersToBeAdded = wanted.availableImagers.Except(oldOne.availableImagers);
                                IEnumerable<int> imagersToBeRemoved = oldOne.availableImagers.Except(wanted.availableImagers);
                                // Statements accumulate into one string that is sent as a single
                                // command. This branch is reached only with an unchanged ID, so
                                // the imager sets must differ and at least one statement is built.
                                query = "";

                                // Add new imagers
                                foreach (int newone in imagersToBeAdded)
                                {
                                    // The wanted and old IDs are equal on this branch, so keying
                                    // the rows by the wanted ID touches the existing workstation.
                                    query += "INSERT INTO imager_exams(fk_idtablemode, fk_geneid, fk_idimager) VALUES ('" + PlatinumIDs.PlatinumModes.getDatabaseMode(wanted.workstation.myID.tableMode) + "', '" + escapeLiteral(wanted.workstation.myID.geneID) + "', '" + PlatinumIDs.PlatinumImagers.getDatabaseImager(newone) + "');";
                                }

                                // Remove old imagers
                                foreach (int oldone in imagersToBeRemoved)
                                {
                                    query += "DELETE FROM imager_exams WHERE fk_idtablemode='" + PlatinumIDs.PlatinumModes.getDatabaseMode(wanted.workstation.myID.tableMode) + "' AND fk_geneid='" + escapeLiteral(wanted.workstation.myID.geneID) + "' AND fk_idimager='" + PlatinumIDs.PlatinumImagers.getDatabaseImager(oldone) + "';";
                                } 
                                
                                using (var updateCmd = new NpgsqlCommand(query, myConnection))
                                {
                                    getExecuteNonQuery(updateCmd);
                                    saveQuery(query);
                                }
                            }

                            // Commits the replacement or imager changes and only then writes the
                            // trace.
                            commitTransaction();
                            Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | PlatinumDataConnection | Control | updateWorkstation");
                        }
                        catch (DBException)
                        {
                            // Failures raised during validation skip the rollback because no BEGIN
                            // was sent. A DBException thrown by addWS after BEGIN is rolled back
                            // here.
                            if (transactionStarted)
                            {
                                rollbackTransaction();
                            }
                            throw;
                        }
                        catch (Exception e)
                        {
                            // Other exceptions are rolled back and rethrown as a plain Exception
                            // carrying the full message chain, not as a DBException.
                            rollbackTransaction();
                            throw new Exception(PlatinumTools.getEntireExceptionMessage(e));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Refuses an ID that already exists and a null or empty imager set, then inserts through
        /// addWS with its own transaction. Unlike the other entry points here, a failed mode or
        /// database-status guard throws instead of returning silently.
        /// </summary>
        public void addWorkstation(WorkstationsImagerPair wanted)
        {
            if(myApp.settings.multiconsoleMode != 2)
            {
                if(myApp.getDatabaseStatus() == null|| Convert.ToBoolean(myApp.getDatabaseStatus()))
                {
                    if(this.getWorkstationByID(wanted.workstation.myID)!=null)
                    {
                        throw new DBException("A workstation with current geneID and table mode already exists.");
                    }
                    if(wanted.availableImagers==null || wanted.availableImagers.Count() == 0)
                    {
                        throw new DBException("Please select some detectors before saving.");
                    }
                    addWS(wanted.workstation, true, wanted.availableImagers);
                    return;
                }
            }
            throw new Exception("Could not add Workstation in a distant database!");
        }

        /// <summary>
        /// Inserts the workstation row, then sends one imager_exams row per imager in a single
        /// batched command. With useTransactions false the caller owns the transaction, and this
        /// method only wraps failures as a DBException, leaving the rollback to the caller.
        /// </summary>
        private void addWS(Workstation wanted, Boolean useTransactions, HashSet<int> availableImagers)
        {
            try
            {
                if (useTransactions)
                {
                    startTransaction();
                }
                // The resource ID and gene ID go through escapeLiteral. The table mode is
                // converted to its database form by PlatinumModes.getDatabaseMode.
                String query = "INSERT INTO WORKSTATION (resourceid, geneid, fk_idtablemode) VALUES ('" + escapeLiteral(wanted.myResourceId) + "', '" + escapeLiteral(wanted.myID.geneID) + "', '" + PlatinumIDs.PlatinumModes.getDatabaseMode(wanted.myID.tableMode) + "');";
                using (var addCmd = new NpgsqlCommand(query, myConnection))
                {
                    getExecuteNonQuery(addCmd);
                    saveQuery(query);
                }

                query = "";
                // Each imager int is mapped to its database value by getDatabaseImager. The
                // statements are joined with spaces and run as one command.
                foreach (int i in availableImagers)
                {
                    query += "INSERT INTO IMAGER_EXAMS(fk_idtablemode, fk_geneid, fk_idimager) VALUES ('" + PlatinumIDs.PlatinumModes.getDatabaseMode(wanted.myID.tableMode) + "', '" + escapeLiteral(wanted.myID.geneID) + "', '" + PlatinumIDs.PlatinumImagers.getDatabaseImager(i) + "'); ";
                }
                using (var addCmd = new NpgsqlCommand(query, myConnection))
                {
                    getExecuteNonQuery(addCmd);
                    saveQuery(query);
                }

                if (useTransactions)
                {
                    commitTransaction();
                }
            }
            catch (Exception e)
            {
                if (useTransactions)
                {
                    rollbackTransaction();
                }
                // When called from updateWorkstation, this DBException reaches that method's
                // DBException handler, which rolls back the shared transaction.
                throw new DBException(PlatinumTools.getEntireExceptionMessage(e));
            }
        }

        /// <summary>
        /// Rewrites the body part, the stitching columns, the English name and the ordered protocol
        /// list of the procedure with id myId, all in one transaction. The patient-position rule is
        /// checked first.
        /// </summary>
        public void updateProcedure(Procedure proc)
        {
            if (myApp.settings.multiconsoleMode != 2)
            {
                if (myApp.getDatabaseStatus() == null || Convert.ToBoolean(myApp.getDatabaseStatus()))
                {
                    if (canAddThisProcedure(proc))
                    {
                        try
                        {
                            startTransaction();
                            // Each group of columns is set by its own UPDATE on the same
                            // idProcedure row.
                            String query = "UPDATE PROCEDURE SET fk_bodyPart='" + escapeLiteral(proc.myBodyPart) + "' WHERE idProcedure='" + proc.myId + "'; ";
                            using (var modifybodyPart = new NpgsqlCommand(query, myConnection))
                            {
                                getExecuteNonQuery(modifybodyPart);
                                saveQuery(query);
                            }

                            // A stitching context writes its gene ID, table mode and imager.
                            // Without one, those columns and feet_to_head are set to null, so a
                            // procedure switched away from stitching keeps no old values.
                            if (proc.stitchingContext != null)
                            {
                                query = "UPDATE PROCEDURE SET fk_geneid='" + escapeLiteral(proc.stitchingContext.geneID) + "', fk_idtablemode='" + PlatinumIDs.PlatinumModes.getDatabaseMode(proc.stitchingContext.tableMode) + "', fk_idimager='" + PlatinumIDs.PlatinumImagers.getDatabaseImager(proc.stitchingContext.myImager) + "' WHERE idProcedure='" + proc.myId + "'; ";
                                using (var modifySC = new NpgsqlCommand(query, myConnection))
                                {
                                    getExecuteNonQuery(modifySC);
                                    saveQuery(query);
                                }

                                // The value is written as its ToString text inside quotes.
                                query = "UPDATE PROCEDURE SET feet_to_head='" + proc.stitchingFromFeetToHead + "' WHERE idProcedure='" + proc.myId + "'; ";
                                using (var modifyFTH = new NpgsqlCommand(query, myConnection))
                                {
                                    getExecuteNonQuery(modifyFTH);
                                    saveQuery(query);
                                }
                            }
                            else
                            {
                                query = "UPDATE PROCEDURE SET fk_geneid=null, fk_idtablemode=null, fk_idimager=null WHERE idProcedure='" + proc.myId + "'; ";
                                using (var modifySC = new NpgsqlCommand(query, myConnection))
                                {
                                    getExecuteNonQuery(modifySC);
                                    saveQuery(query);
                                }

                                query = "UPDATE PROCEDURE SET feet_to_head=null WHERE idProcedure='" + proc.myId + "'; ";
                                using (var modifyFTH = new NpgsqlCommand(query, myConnection))
                                {
                                    getExecuteNonQuery(modifyFTH);
                                    saveQuery(query);
                                }
                            }

                            // Only the English name row (fk_idLanguage 'EN') is changed, with
                            // quotes doubled the same way as in escapeLiteral. Under standard
                            // UPDATE semantics, a missing EN row means nothing is written.
                            query = "UPDATE TRAD_PROCEDURE SET name='" + ("" + proc.myTraduction).Replace("'", "''") + "' WHERE fk_idProcedure='" + proc.myId + "' AND fk_idLanguage='EN'; ";
                            using (var modifyTraduction = new NpgsqlCommand(query, myConnection))
                            {
                                getExecuteNonQuery(modifyTraduction);
                                saveQuery(query);
                            }

                            // We remove all protocols from procdure
                            query = "DELETE FROM CORRESPONDS WHERE fk_idProcedure='" + proc.myId + "';";
                            // All protocol links are removed and then reinserted, so removed
                            // protocols disappear and the new order replaces the old one.
                            using (var modifyProtocolsReset = new NpgsqlCommand(query, myConnection))
                            {
                                getExecuteNonQuery(modifyProtocolsReset);
                                saveQuery(query);
                            }

                            // We insert the new protocols in same order as they were specified
                            for (int i = 0; i < proc.myProtocols.Count(); i++)
                            {
                                // The loop index becomes sequenceorder, starting at 0. For
                                // example, protocols [P5, P9] give rows (id, 5, 0) and (id, 9, 1).
                                Protocol proto = proc.myProtocols.ElementAt(i);
                                query = "INSERT INTO CORRESPONDS (fk_idprocedure, fk_idprotocol, sequenceorder) values('" + proc.myId + "', '" + proto.myId + "', '" + i + "'); ";
                                using (var modifyOneProtocol = new NpgsqlCommand(query, myConnection))
                                {
                                    getExecuteNonQuery(modifyOneProtocol);
                                    saveQuery(query);
                                }
                            }
                            commitTransaction();
                            Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | PlatinumDataConnection | Control | updateProcedure(" + proc.myId + ")");
                        }
                        catch (Exception e)
                        {
                            // A rollback here undoes every update already made above, so the
                            // procedure is not left half-changed.
                            rollbackTransaction();
                            throw new DBException(PlatinumTools.getEntireExceptionMessage(e));
                        }
                    }
                    else
                    {
                        throw new Exception("Could not update this procedure.");
                    }
                }
            }
        }

        /// <summary>
        /// nextval advances the sequence and returns the new value. The method returns -1 when the
        /// database status is false, since no query is sent; addProc treats -1 as failure.
        /// </summary>
        private int getNextSequenceValue(string sequenceName)
        {
            int result = -1;
            if (myApp.getDatabaseStatus() == null || Convert.ToBoolean(myApp.getDatabaseStatus()))
            {
                string query = "SELECT nextval('" + sequenceName + "');";
                using (var cmd = new NpgsqlCommand(query, myConnection))
                {
                    var sqlResult = getExecuteReader(cmd);
                    // The query is logged after the reader opens and before its single row is
                    // read.
                    saveQuery(query);
                    while (sqlResult.Read())
                    {
                        result = Convert.ToInt32(sqlResult.GetValue(0).ToString());
                    }
                    sqlResult.Close();
                }
            }
            return result;
        }

        /// <summary>
        /// Reads nextval and subtracts one to get the value before this call. For example, if the
        /// last value was 7, nextval returns 8 and result is 7; setval(seq, 7) then makes the next
        /// nextval return 8 again, as if untouched. A result of 0 means nextval returned 1, and the
        /// sequence is dropped and recreated to start at 1.
        /// </summary>
        private int getOriginalSequenceValue(string sequenceName)
        {
            int result = -1;
            if (myApp.getDatabaseStatus() == null || Convert.ToBoolean(myApp.getDatabaseStatus()))
            {
                string query = "SELECT nextval('" + sequenceName + "');";
                using (var cmd = new NpgsqlCommand(query, myConnection))
                {
                    var sqlResult = getExecuteReader(cmd);
                    saveQuery(query);
                    while (sqlResult.Read())
                    {
                        result = Convert.ToInt32(sqlResult.GetValue(0).ToString());
                    }
                    sqlResult.Close();
                    result--;
                }
                if (result > 1)
                {
                    query = "SELECT setval('" + sequenceName + "', " + result + ");";
                    using (var cmd = new NpgsqlCommand(query, myConnection))
                    {
                        getExecuteNonQuery(cmd);
                        saveQuery(query);
                    }
                }
                else if (result == 0)
                {
                    query = "DROP SEQUENCE " + sequenceName + ";";
                    query += " CREATE SEQUENCE " + sequenceName + " INCREMENT BY 1 START WITH 1;";
                    using (var cmd = new NpgsqlCommand(query, myConnection))
                    {
                        getExecuteNonQuery(cmd);
                        saveQuery(query);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// A positive id calls setval, so the next nextval returns id+1. Zero drops and recreates
        /// the sequence so the next nextval returns 1. A negative id changes nothing, and id is
        /// returned unchanged in every case.
        /// </summary>
        private int setSequenceValue(string sequenceName, int id)
        {
            if (myApp.getDatabaseStatus() == null || Convert.ToBoolean(myApp.getDatabaseStatus()))
            {
                if (id > 0)
                {
                    string query = "SELECT setval('" + sequenceName + "', " + id + ");";
                    using (var cmd = new NpgsqlCommand(query, myConnection))
                    {
                        getExecuteNonQuery(cmd);
                        saveQuery(query);
                    }
                }
                else if (id == 0)
                {
                    string query = "DROP SEQUENCE " + sequenceName + ";";
                    query += " CREATE SEQUENCE " + sequenceName + " INCREMENT BY 1 START WITH 1;";
                    using (var cmd = new NpgsqlCommand(query, myConnection))
                    {
                        getExecuteNonQuery(cmd);
                        saveQuery(query);
                    }
                }
            }
            return id;
        }

        /// <summary>
        /// Applies the same guards as the other entry points, returning silently when they fail. It
        /// then checks the patient-position rule and inserts through addProc with its own
        /// transaction.
        /// </summary>
        public void addProcedure(ToEnterProcedure proc)
        {
            if (myApp.settings.multiconsoleMode != 2)
            {
                if (myApp.getDatabaseStatus() == null || Convert.ToBoolean(myApp.getDatabaseStatus()))
                {
                    if (canAddThisProcedure(proc))
                    {
                        addProc(proc, true);
                    }
                    else
                    {
                        throw new Exception("Could not add this procedure.");
                    }
                }
            }
        }

        /// <summary>
        /// Inserts a new procedure row, its CORRESPONDS links in list order and its English name.
        /// The new id comes from procedure_sequence before BEGIN. PostgreSQL does not undo nextval
        /// on rollback, so a failed insert leaves that id unused.
        /// </summary>
        private void addProc(ToEnterProcedure proc, Boolean useTransactions)
        {
            try
            {
                int nextVal = getNextSequenceValue("procedure_sequence");
                if (nextVal != -1)
                {
                    if (useTransactions)
                    {
                        startTransaction();
                    }

                    String query = "";
                    // With a stitching context, its workstation and imager columns are filled.
                    // Otherwise those columns are omitted from the INSERT and take their column
                    // defaults.
                    if (proc.stitchingContext != null)
                    {
                        query = "INSERT INTO PROCEDURE (idprocedure, fk_bodypart, feet_to_head, fk_geneid, fk_idtablemode, fk_idimager) VALUES ('" + nextVal + "', '" + escapeLiteral(proc.bodyPart) + "', '" + proc.feetToHead + "', '" + escapeLiteral(proc.stitchingContext.geneID) + "', '" + PlatinumIDs.PlatinumModes.getDatabaseMode(proc.stitchingContext.tableMode)
                            + "', '" + PlatinumIDs.PlatinumImagers.getDatabaseImager(proc.stitchingContext.myImager) + "');";
                    }
                    else
                    {
                        query = "INSERT INTO PROCEDURE (idprocedure, fk_bodypart, feet_to_head) VALUES ('" + nextVal + "', '" + escapeLiteral(proc.bodyPart) + "', '" + proc.feetToHead + "');";
                    }
                    using (var cmd = new NpgsqlCommand(query, myConnection))
                    {
                        getExecuteNonQuery(cmd);
                        saveQuery(query);
                    }

                    // sequenceorder starts at 0 and follows list order, matching what
                    // updateProcedure writes.
                    for (int i = 0; i < proc.associatedProtocols.Count(); i++)
                    {
                        Protocol proto = proc.associatedProtocols.ElementAt(i);
                        query = "INSERT INTO CORRESPONDS (fk_idprocedure, fk_idprotocol, sequenceorder) values('" + nextVal + "', '" + proto.myId + "', '" + i + "'); ";
                        using (var modifyOneProtocol = new NpgsqlCommand(query, myConnection))
                        {
                            getExecuteNonQuery(modifyOneProtocol);
                            saveQuery(query);
                        }
                    }

                    // The English name is inserted last, with single quotes doubled as in
                    // escapeLiteral.
                    query = "INSERT INTO TRAD_PROCEDURE (fk_idlanguage, fk_idprocedure, name) VALUES ('EN', '" + nextVal + "', '" + ("" + proc.englishName).Replace("'", "''") + "');";
                    using (var cmd = new NpgsqlCommand(query, myConnection))
                    {
                        getExecuteNonQuery(cmd);
                        saveQuery(query);
                    }

                    if (useTransactions)
                    {
                        commitTransaction();
                    }
                }
                else
                {
                    // This throw is caught by the handler below and rethrown as a DBException.
                    throw new Exception("Problem with procedure sequence!");
                }
            }
            catch (Exception e)
            {
                if (useTransactions)
                {
                    rollbackTransaction();
                }
                throw new DBException(PlatinumTools.getEntireExceptionMessage(e));
            }
        }

        /// <summary>
        /// Sends BEGIN on the shared connection and passes v to saveQuery. When the multiconsole
        /// mode is 2, nothing is sent, and the commit and rollback methods below follow the same
        /// rule.
        /// </summary>
        private void startTransaction(string v)
        {
            if (myApp.settings.multiconsoleMode != 2)
            {
                String query = "BEGIN;";
                using (var cmd = new NpgsqlCommand(query, myConnection))
                {
                    getExecuteNonQuery(cmd);
                    saveQuery(query, v);
                }
            }
        }
        /// <summary>
        /// Sends COMMIT on the same connection so every statement since BEGIN takes effect
        /// together.
        /// </summary>
        private void commitTransaction(string v)
        {
            if (myApp.settings.multiconsoleMode != 2)
            {
                String query = "COMMIT;";
                using (var cmd = new NpgsqlCommand(query, myConnection))
                {
                    getExecuteNonQuery(cmd);
                    saveQuery(query, v);
                }
            }
        }
        /// <summary>
        /// Sends ROLLBACK on the same connection, discarding every statement since BEGIN.
        /// </summary>
        private void rollbackTransaction(string v)
        {
            if (myApp.settings.multiconsoleMode != 2)
            {
                String query = "ROLLBACK;";
                using (var cmd = new NpgsqlCommand(query, myConnection))
                {
                    getExecuteNonQuery(cmd);
                    saveQuery(query, v);
                }
            }
        }

        /// <summary>
        /// The parameterless overloads pass myCurrentVersion as text, so every transaction
        /// statement is saved with the current version value.
        /// </summary>
        private void startTransaction()
        {
            startTransaction(myCurrentVersion + "");
        }
        private void commitTransaction()
        {
            commitTransaction(myCurrentVersion + "");
        }
        private void rollbackTransaction()
        {
            rollbackTransaction(myCurrentVersion + "");
        }
    }
}
