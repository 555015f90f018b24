/*
 * Stores, updates and deletes table presets (TABLE_SETTING rows, each with an English row in
 * TRAD_TABLE_SETTING), deletes procedures, and reads presets back through getExecuteReader and
 * getTableAPRHashset. Each write method first checks that multiconsoleMode is not 2 and that the
 * database status is null or true. It then runs its statements between startTransaction and
 * commitTransaction, calls rollbackTransaction on failure and rethrows as DBException. Every
 * executed statement is passed to saveQuery, which records it with the current database version.
 * The getSQLTranslation overloads turn model objects into quoted SQL literal strings with dot
 * decimal separators, which the INSERT and UPDATE texts then splice in. The rest maps
 * patient-position codes to image flips, implements the dispose pattern for the connection, and
 * declares the handler delegates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Npgsql;
using System.Data;
using System.Windows;
using System.Data.Odbc;

namespace PlatinumView
{
    public partial class PlatinumDataConnection : IDisposable
    {

        #region PROCEDURE MANAGEMENT

        /// <summary>
        /// Deletes a procedure together with the rows that point at it, in one transaction.
        /// CORRESPONDS links go first, then the English translation, then the PROCEDURE row, so
        /// nothing referencing the id is left when the parent row goes. Non-English translation
        /// rows are not touched here.
        /// </summary>
        public void deleteProcedure(int id)
        {
            // When multiconsoleMode is 2 the method returns without doing anything and without
            // raising an error. The same guard opens every write method in this part of the class.
            if (myApp.settings.multiconsoleMode != 2)
            {
                // A null status is treated as "available". Only a status that converts to false
                // skips the work, and it does so silently, so callers cannot tell a skipped delete
                // from a successful one.
                if (myApp.getDatabaseStatus() == null || Convert.ToBoolean(myApp.getDatabaseStatus()))
                {
                    try
                    {
                        string req;
                        // The transaction is opened before the first DELETE so that all three
                        // statements commit or roll back as a unit.
                        this.startTransaction();

                        // id is an int, so the quoted value is always plain digits. PostgreSQL
                        // resolves the quoted literal to the column's type.
                        req = "DELETE FROM CORRESPONDS WHERE fk_idProcedure='" + id + "';";

                        using (NpgsqlCommand myCommand = new NpgsqlCommand(req, myConnection))
                        {
                            this.getExecuteNonQuery(myCommand);
                            // The statement is logged only after it executes without throwing. If
                            // a later statement fails, the queries already logged stay in the log
                            // even though the transaction is rolled back.
                            this.saveQuery(req);
                        }

                        // Suppression procedure table trad EN
                        req = "DELETE FROM TRAD_PROCEDURE WHERE fk_idProcedure='" + id + "' AND fk_idLanguage='EN';";

                        using (NpgsqlCommand myCommand = new NpgsqlCommand(req, myConnection))
                        {
                            this.getExecuteNonQuery(myCommand);
                            this.saveQuery(req);
                        }

                        // Suppression procedure
                        req = "DELETE FROM PROCEDURE WHERE idProcedure='" + id + "';";

                        using (NpgsqlCommand myCommand = new NpgsqlCommand(req, myConnection))
                        {
                            this.getExecuteNonQuery(myCommand);
                            this.saveQuery(req);
                        }

                        // The UI trace is written only after a successful commit. Its timestamp
                        // has millisecond precision, for example "14:03:27.512".
                        this.commitTransaction();
                        Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | PlatinumDataConnection | Control | deleteProcedure(" + id + ")");
                    }
                    catch (Exception e)
                    {
                        // Rollback runs before the rethrow, so the connection is not left inside
                        // an open transaction. The caller receives a DBException that carries the
                        // whole exception message chain.
                        this.rollbackTransaction();
                        throw new DBException(PlatinumTools.getEntireExceptionMessage(e));
                    }
                }
            }
        }

        #endregion

        #region TABLE APR MANAGEMENT

        /// <summary>
        /// Public entry point that always lets the insert manage its own transaction. The private
        /// overload with false leaves start, commit and rollback to a caller that already holds a
        /// transaction.
        /// </summary>
        public void saveTableAPR(TableConfiguration apr)
        {
            saveTableAPR(apr, true);
        }

        private void saveTableAPR(TableConfiguration apr, bool useTransactions)
        {
            if (myApp.settings.multiconsoleMode != 2)
            {
                if (myApp.getDatabaseStatus() == null || Convert.ToBoolean(myApp.getDatabaseStatus()))
                {
                    try
                    {
                        // The new row's key comes from the sequence rather than from apr.id. A
                        // return of -1 means no value could be obtained, and nothing is written in
                        // that case.
                        int tmpVal = getNextSequenceValue("table_setting_sequence");
                        if (tmpVal != -1)
                        {
                            int id = tmpVal;
                            // The translation happens before any transaction is opened. If
                            // englishName is null, getSQLTranslation throws here, the outer catch
                            // turns that into a DBException, and no rollback is needed.
                            SQLTableConfiguration aprTranslate = getSQLTranslation(apr);
                            String req;

                            try
                            {
                                if (useTransactions)
                                {
                                    this.startTransaction();
                                }

                                // The column list and the value list must stay in the same order:
                                // nineteen columns, nineteen values. sfdval and nbshotsperfilm are
                                // always inserted as null, and the units are fixed to 'mm' and
                                // '°'. The remaining values arrive already quoted from
                                // getSQLTranslation, which is why they are concatenated without
                                // extra quotes.
                                req = "INSERT INTO TABLE_SETTING (idtablesetting, resourceid, crossval, longval, panelioval, panelhfval, lifterval, sfdval, focalval, tiltingval, tubeincidenceval, directmode, nbshotsperfilm, fk_iddistanceunit, fk_idangleunit, ispositionvisible, columnval, sidval, fk_idcolfilter) VALUES (" +
                                                                                                                                                                                                        id + ", " +
                                                                                                                                                                                                        aprTranslate.resourceIcon + ", " +
                                                                                                                                                                                                        aprTranslate.transversalCollimator + ", " +
                                                                                                                                                                                                        aprTranslate.longitudinalCollimator + ", " +
                                                                                                                                                                                                        aprTranslate.panelIO + ", " +
                                                                                                                                                                                                        aprTranslate.panelHF + ", " +
                                                                                                                                                                                                        aprTranslate.lifterValue + ", " +
                                                                                                                                                                                                        "null" + ", " +
                                                                                                                                                                                                        aprTranslate.focal + ", " +
                                                                                                                                                                                                        aprTranslate.tiltingValue + ", " +
                                                                                                                                                                                                        aprTranslate.tube + ", " +
                                                                                                                                                                                                        aprTranslate.directMode + ", " +
                                                                                                                                                                                                        "null" + ", " +
                                                                                                                                                                                                        "'mm'" + ", " +
                                                                                                                                                                                                        "'°'" + ", " +
                                                                                                                                                                                                        aprTranslate.isPositionVisible + ", " +
                                                                                                                                                                                                        aprTranslate.column + ", " +
                                                                                                                                                                                                        aprTranslate.sid + ", " +
                                                                                                                                                                                                        aprTranslate.colfilter + ");";

                                // The TABLE_SETTING row is inserted before its translation row,
                                // which references it through fk_idtablesetting.
                                using (NpgsqlCommand myCommand = new NpgsqlCommand(req, myConnection))
                                {
                                    this.getExecuteNonQuery(myCommand);
                                    this.saveQuery(req);
                                }

                                // Trad EN
                                req = "INSERT INTO TRAD_TABLE_SETTING (fk_idlanguage, fk_idtablesetting, name) VALUES ('EN', '" + id + "', '" + escapeSqlLiteral(apr.englishName) + "');";

                                using (NpgsqlCommand myCommand = new NpgsqlCommand(req, myConnection))
                                {
                                    this.getExecuteNonQuery(myCommand);
                                    this.saveQuery(req);
                                }

                                // With useTransactions false, neither commit nor the UI trace
                                // happens here. Both are the caller's responsibility.
                                if (useTransactions)
                                {
                                    this.commitTransaction();
                                    Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | PlatinumDataConnection | Control | saveTableAPR(" + apr.id + ")");
                                }
                            }
                            catch (Exception e)
                            {
                                // Rollback is skipped when the caller owns the transaction, so the
                                // caller's own error handling must roll it back.
                                if (useTransactions)
                                {
                                    this.rollbackTransaction();
                                }
                                // Only e.Message is kept at this level. The outer catch then wraps
                                // this DBException again with getEntireExceptionMessage, so
                                // callers see a DBException whose message contains this inner one.
                                throw new DBException(e.Message);
                            }
                        }
                        else
                        {
                            // Thrown inside the outer try, so it reaches the caller as a
                            // DBException, not as a plain Exception.
                            throw new Exception("Problem with table_setting sequence!");
                        }
                    }
                    catch (Exception e)
                    {
                        // Every failure path of saveTableAPR, including sequence and translation
                        // errors, leaves the method as a DBException.
                        throw new DBException(PlatinumTools.getEntireExceptionMessage(e));
                    }
                }
            }
        }

        /// <summary>
        /// Returns every preset. When the database status is false the result is an empty set
        /// rather than null, so callers can iterate it without a check.
        /// </summary>
        public HashSet<TableConfiguration> getAllTableAPR()
        {
            HashSet<TableConfiguration> aprList = new HashSet<TableConfiguration>();
            if (myApp.getDatabaseStatus() == null || Convert.ToBoolean(myApp.getDatabaseStatus()))
            {
                using (NpgsqlCommand myCommand = new NpgsqlCommand("SELECT * FROM TABLE_SETTING", myConnection))
                {
                    NpgsqlDataReader myReader = this.getExecuteReader(myCommand);
                    // getTableAPRHashset consumes the reader and builds the set of
                    // TableConfiguration objects from its rows.
                    aprList = this.getTableAPRHashset(myReader);
                }
            }
            return aprList;
        }

        /// <summary>
        /// Returns null in three cases: the database status is false, no row matches, or the mapped
        /// set does not hold exactly one entry.
        /// </summary>
        public TableConfiguration getTableAPRByID(string id)
        {
            if (myApp.getDatabaseStatus() == null || Convert.ToBoolean(myApp.getDatabaseStatus()))
            {
                // The id is quoted and single quotes inside it are doubled, so the lookup compares
                // against the literal text.
                using (NpgsqlCommand myCommand = new NpgsqlCommand("SELECT * FROM TABLE_SETTING WHERE idtablesetting='" + escapeSqlLiteral(id) + "'", myConnection))
                {
                    NpgsqlDataReader myReader = this.getExecuteReader(myCommand);
                    HashSet<TableConfiguration> aprList = this.getTableAPRHashset(myReader);

                    if (aprList.Count() == 1)
                    {
                        return aprList.First();
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Same as getAllTableAPR, but restricted to rows whose ispositionvisible column equals
        /// true. It also returns an empty set when the database is unavailable.
        /// </summary>
        public HashSet<TableConfiguration> getVisibleTableAPR()
        {
            HashSet<TableConfiguration> aprList = new HashSet<TableConfiguration>();
            if (myApp.getDatabaseStatus() == null || Convert.ToBoolean(myApp.getDatabaseStatus()))
            {
                using (NpgsqlCommand myCommand = new NpgsqlCommand("SELECT * FROM TABLE_SETTING WHERE ispositionvisible='true'", myConnection))
                {
                    NpgsqlDataReader myReader = this.getExecuteReader(myCommand);
                    aprList = this.getTableAPRHashset(myReader);
                }
            }
            return aprList;
        }

        /// <summary>
        /// Delete a table APR in the database
        /// 
        /// If this table APR is used in some protocol, it cannot be deleted.
        /// </summary>
        /// <param name="apr"></param>
        public void deleteTableAPR(TableConfiguration apr)
        {
            if (myApp.settings.multiconsoleMode != 2)
            {
                if (myApp.getDatabaseStatus() == null || Convert.ToBoolean(myApp.getDatabaseStatus()))
                {
                    // Presets still referenced from SETTING are refused. This check runs before
                    // the transaction and outside the try, so its DBException reaches the caller
                    // directly, without a rollback.
                    using (NpgsqlCommand myCommand = new NpgsqlCommand("SELECT count(*) FROM SETTING WHERE fk_idtablesetting='" + escapeSqlLiteral(apr.id) + "';", myConnection))
                    {
                        NpgsqlDataReader myReader = this.getExecuteReader(myCommand);

                        // count(*) without GROUP BY always yields exactly one row, so a single
                        // Read positions the reader on the count.
                        myReader.Read();
                        int count = Convert.ToInt32(myReader.GetValue(0).ToString());
                        // The reader is closed before further commands run on the same connection,
                        // because Npgsql allows only one open reader per connection at a time.
                        myReader.Close();

                        if (count != 0)
                        {
                            throw new DBException("This table APR cannot be deleted because it's used in some protocol.");
                        }

                        try
                        {
                            string req;
                            // The translation row is deleted before the preset row it references,
                            // and both deletes commit together.
                            this.startTransaction();

                            // Suppression table APR trad EN
                            req = "DELETE FROM TRAD_TABLE_SETTING WHERE fk_idtablesetting='" + escapeSqlLiteral(apr.id) + "' AND fk_idlanguage='EN';";

                            using (NpgsqlCommand myCommand2 = new NpgsqlCommand(req, myConnection))
                            {
                                this.getExecuteNonQuery(myCommand2);
                                this.saveQuery(req);
                            }

                            // Suppression table APR
                            req = "DELETE FROM TABLE_SETTING WHERE idtablesetting='" + escapeSqlLiteral(apr.id) + "';";

                            using (NpgsqlCommand myCommand3 = new NpgsqlCommand(req, myConnection))
                            {
                                this.getExecuteNonQuery(myCommand3);
                                this.saveQuery(req);
                            }

                            this.commitTransaction();
                            Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | PlatinumDataConnection | Control | deleteTableAPR(" + apr.id + ")");
                        }
                        catch (Exception e)
                        {
                            this.rollbackTransaction();
                            throw new DBException(PlatinumTools.getEntireExceptionMessage(e));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Updates a preset in place, subject to two guards. If any protocol uses the preset,
        /// directMode must stay unchanged. If any tomography protocol uses it, tube must be exactly
        /// 0.0. The English name is updated first, then the preset columns, all in one transaction.
        /// </summary>
        public void updateTableAPR(TableConfiguration apr)
        {
            // Both guard queries and the old-value lookup run before the transaction starts, so a
            // refusal throws before anything is written.
            if (myApp.settings.multiconsoleMode != 2) {
                if (myApp.getDatabaseStatus() == null || Convert.ToBoolean(myApp.getDatabaseStatus()))
                {
                    using (NpgsqlCommand myCommand = new NpgsqlCommand("SELECT count(*) FROM SETTING WHERE fk_idtablesetting='" + escapeSqlLiteral(apr.id) + "';", myConnection))
                    {
                        NpgsqlDataReader myReader = this.getExecuteReader(myCommand);

                        myReader.Read();
                        int countSetting = Convert.ToInt32(myReader.GetValue(0).ToString());
                        myReader.Close();

                        // The stored version is read through getTableAPRByID, which opens its own
                        // reader. That is only possible because myReader was closed just before.
                        TableConfiguration oldAPR = this.getTableAPRByID(apr.id);
                        if (countSetting != 0)
                        {
                            // Only directMode is compared with the stored preset. Every other
                            // field may change even when protocols use the preset.
                            if (apr.directMode != oldAPR.directMode)
                            {
                                throw new DBException("You cannot change tracking configuration because this table preset is used in some protocol.");
                            }
                        }

                        // Counts only the SETTING rows whose protocol has fk_idtablemode set to
                        // 'tomography'.
                        using (NpgsqlCommand myCommand2 = new NpgsqlCommand("SELECT count(*) FROM SETTING WHERE fk_idtablesetting='" + escapeSqlLiteral(apr.id) + "' AND fk_idprotocol in (SELECT idprotocol FROM protocol WHERE fk_idtablemode='tomography');", myConnection))
                        {
                            NpgsqlDataReader myReader2 = this.getExecuteReader(myCommand2);

                            myReader2.Read();
                            int countTomoSetting = Convert.ToInt32(myReader2.GetValue(0).ToString());
                            myReader2.Close();

                            // Worked cases with countTomoSetting equal to 2: a tube of 0.0 passes,
                            // a null tube throws, and a tube of 15 throws. With a count of 0 any
                            // tube value passes.
                            if (countTomoSetting != 0 && (apr.tube == null || apr.tube != 0.0))
                            {
                                throw new DBException("You cannot change the tube configuration because this table preset is used in some tomography protocol.");
                            }

                            try
                            {
                                // This escaped id is used for the translation update. The
                                // TABLE_SETTING updates use the quoted id built by
                                // getSQLTranslation instead.
                                string id = escapeSqlLiteral(apr.id);
                                this.startTransaction();
                                string req;

                                // Update table APR trad EN
                                req = "UPDATE TRAD_TABLE_SETTING SET name='" + escapeSqlLiteral(apr.englishName) + "' WHERE fk_idtablesetting='" + id + "' AND fk_idlanguage='EN';";

                                using (NpgsqlCommand myCommand3 = new NpgsqlCommand(req, myConnection))
                                {
                                    this.getExecuteNonQuery(myCommand3);
                                    this.saveQuery(req);
                                }

                                // The translation runs inside the try, after the name update has
                                // already been sent. A null englishName therefore throws here and
                                // is undone by the rollback below.
                                SQLTableConfiguration aprTranslate = getSQLTranslation(apr);

                                // Update table appareil
                                req = " UPDATE TABLE_SETTING SET resourceid=" + aprTranslate.resourceIcon + " WHERE idtablesetting=" + aprTranslate.id + ";";
                                // Fourteen single-column UPDATE statements are joined into one
                                // command text separated by semicolons, and all of them run inside
                                // the same transaction. Unlike the insert, sfdval, nbshotsperfilm
                                // and the unit columns are never updated.
                                req += "  UPDATE TABLE_SETTING SET crossval=" + aprTranslate.transversalCollimator + " WHERE idtablesetting=" + aprTranslate.id + ";";
                                req += "  UPDATE TABLE_SETTING SET longval=" + aprTranslate.longitudinalCollimator + " WHERE idtablesetting=" + aprTranslate.id + ";";
                                req += "  UPDATE TABLE_SETTING SET panelioval=" + aprTranslate.panelIO + " WHERE idtablesetting=" + aprTranslate.id + ";";
                                req += "  UPDATE TABLE_SETTING SET panelhfval=" + aprTranslate.panelHF + " WHERE idtablesetting=" + aprTranslate.id + ";";
                                req += "  UPDATE TABLE_SETTING SET lifterval=" + aprTranslate.lifterValue + " WHERE idtablesetting=" + aprTranslate.id + ";";
                                req += "  UPDATE TABLE_SETTING SET focalval=" + aprTranslate.focal + " WHERE idtablesetting=" + aprTranslate.id + ";";
                                req += "  UPDATE TABLE_SETTING SET tiltingval=" + aprTranslate.tiltingValue + " WHERE idtablesetting=" + aprTranslate.id + ";";
                                req += "  UPDATE TABLE_SETTING SET tubeincidenceval=" + aprTranslate.tube + " WHERE idtablesetting=" + aprTranslate.id + ";";
                                req += "  UPDATE TABLE_SETTING SET columnval=" + aprTranslate.column + " WHERE idtablesetting=" + aprTranslate.id + ";";
                                req += "  UPDATE TABLE_SETTING SET directmode=" + aprTranslate.directMode + " WHERE idtablesetting=" + aprTranslate.id + ";";
                                req += "  UPDATE TABLE_SETTING SET ispositionvisible=" + aprTranslate.isPositionVisible + " WHERE idtablesetting=" + aprTranslate.id + ";";
                                req += "  UPDATE TABLE_SETTING SET fk_idcolfilter=" + aprTranslate.colfilter + " WHERE idtablesetting=" + aprTranslate.id + ";";
                                req += "  UPDATE TABLE_SETTING SET sidval=" + aprTranslate.sid + " WHERE idtablesetting=" + aprTranslate.id + "; ";

                                using (NpgsqlCommand myCommand4 = new NpgsqlCommand(req, myConnection))
                                {
                                    this.getExecuteNonQuery(myCommand4);
                                    this.saveQuery(req);
                                }

                                // Committed only after the name update and all fourteen column
                                // updates have executed.
                                this.commitTransaction();
                                Logs.Instance.writeUITrace(DateTime.Now.ToString("HH:mm:ss.fff") + " | PlatinumDataConnection | Control | updateTableAPR(" + apr.id + ")");
                            }
                            catch (Exception e)
                            {
                                this.rollbackTransaction();
                                throw new DBException(PlatinumTools.getEntireExceptionMessage(e));
                            }
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal. For example,
        /// O'Neil becomes O''Neil. A null value passes through as null.
        /// </summary>
        private static string escapeSqlLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        private static SQLTableConfiguration getSQLTranslation(TableConfiguration apr)
        {
            SQLTableConfiguration aprTranslate = new SQLTableConfiguration();

            if (apr.column != null)
            {
                // For example, a column value of 12.5 under a culture with a decimal comma formats
                // as 12,5. That gives '12,5', which the Replace turns into '12.5', the form
                // PostgreSQL parses.
                aprTranslate.column = "'" + Convert.ToDouble(apr.column) + "'";
                aprTranslate.column = aprTranslate.column.Replace(',', '.');
            }

            if (apr.focal != null)
            {
                aprTranslate.focal = "'" + Convert.ToDouble(apr.focal) + "'";
                aprTranslate.focal = aprTranslate.focal.Replace(',', '.');
            }

            if (apr.lifterValue != null)
            {
                aprTranslate.lifterValue = "'" + Convert.ToDouble(apr.lifterValue) + "'";
                aprTranslate.lifterValue = aprTranslate.lifterValue.Replace(',', '.');
            }

            if (apr.longitudinalCollimator != null)
            {
                aprTranslate.longitudinalCollimator = "'" + Convert.ToDouble(apr.longitudinalCollimator) + "'";
                aprTranslate.longitudinalCollimator = aprTranslate.longitudinalCollimator.Replace(',', '.');
            }

            if (apr.panelHF != null)
            {
                aprTranslate.panelHF = "'" + Convert.ToDouble(apr.panelHF) + "'";
                aprTranslate.panelHF = aprTranslate.panelHF.Replace(',', '.');
            }

            if (apr.panelIO != null)
            {
                aprTranslate.panelIO = "'" + Convert.ToDouble(apr.panelIO) + "'";
                aprTranslate.panelIO = aprTranslate.panelIO.Replace(',', '.');
            }

            if (apr.resourceIcon != null)
            {
                // The resource value is handled as text: it is converted to string and its quotes
                // are doubled, rather than being formatted as a number.
                aprTranslate.resourceIcon = "'" + escapeSqlLiteral(Convert.ToString(apr.resourceIcon)) + "'";
            }

            if (apr.tiltingValue != null)
            {
                aprTranslate.tiltingValue = "'" + Convert.ToDouble(apr.tiltingValue) + "'";
                aprTranslate.tiltingValue = aprTranslate.tiltingValue.Replace(',', '.');
            }

            if (apr.transversalCollimator != null)
            {
                aprTranslate.transversalCollimator = "'" + Convert.ToDouble(apr.transversalCollimator) + "'";
                aprTranslate.transversalCollimator = aprTranslate.transversalCollimator.Replace(',', '.');
            }

            if (apr.tube != null)
            {
                aprTranslate.tube = "'" + Convert.ToDouble(apr.tube) + "'";
                aprTranslate.tube = aprTranslate.tube.Replace(',', '.');
            }

            if (apr.sid != null)
            {
                aprTranslate.sid = "'" + Convert.ToDouble(apr.sid) + "'";
                aprTranslate.sid = aprTranslate.sid.Replace(',', '.');
            }

            if (apr.colfilter != null)
            {
                // colfilter is an integer, so no decimal separator can appear and no Replace is
                // needed.
                aprTranslate.colfilter = "'" + Convert.ToInt32(apr.colfilter) + "'";
            }

            // directMode, id and isPositionVisible are always set, whether or not the source
            // values are null.
            aprTranslate.directMode = "'" + apr.directMode + "'";

            aprTranslate.id = "'" + escapeSqlLiteral(apr.id) + "'";

            aprTranslate.isPositionVisible = "'" + apr.isPositionVisible + "'";

            // The name check comes last, so all other fields are converted first. A missing name
            // still aborts the whole translation with a plain Exception.
            if (apr.englishName == null)
            {
                throw new Exception("A name should be given to the table apr");
            }

            aprTranslate.englishName = "'" + escapeSqlLiteral(apr.englishName) + "'";

            return aprTranslate;
        }


        /// <summary>
        /// Same conversion idea for an APR, producing a SQLAPR. Text fields tableAPRid and
        /// collimatorIrisAperture are skipped when they are empty as well as when null. The numeric
        /// fields such as kV, mA, mas, ms, fKv, fMa, opacityDensity, PPS and both collimator
        /// apertures are always quoted, with commas turned into dots.
        /// </summary>
        private static SQLAPR getSQLTranslation(APR apr)
        {
            SQLAPR aprTranslate = new SQLAPR();

            if (!String.IsNullOrEmpty(apr.tableAPRid))
            {
                aprTranslate.tableAPRid = "'" + escapeSqlLiteral(apr.tableAPRid) + "'";
            }

            if (apr.patientPositionDetails != null)
            {
                aprTranslate.patientPositionDetails = "'" + escapeSqlLiteral(Convert.ToString(apr.patientPositionDetails)) + "'";
            }

            if (apr.ABS != null)
            {
                // ABS is formatted with its default string form in the current culture. The comma
                // replacement makes the decimal separator a dot.
                aprTranslate.ABS = "'" + apr.ABS + "'";
                aprTranslate.ABS = aprTranslate.ABS.Replace(',', '.');
            }

            aprTranslate.collimatorXAperture = "'" + apr.collimatorXAperture + "'";
            aprTranslate.collimatorXAperture = aprTranslate.collimatorXAperture.Replace(',', '.');

            aprTranslate.collimatorYAperture = "'" + apr.collimatorYAperture + "'";
            aprTranslate.collimatorYAperture = aprTranslate.collimatorYAperture.Replace(',', '.');

            if (!String.IsNullOrEmpty(apr.collimatorIrisAperture))
            {
                aprTranslate.collimatorIris = "'" + escapeSqlLiteral(apr.collimatorIrisAperture) + "'";
            }

            if (apr.collimatorFilter != null)
            {
                aprTranslate.collimatorFilter = "'" + apr.collimatorFilter + "'";
            }

            if (apr.curveABS != null)
            {
                aprTranslate.curveABS = "'" + apr.curveABS + "'";
            }

            if (apr.curveRAD != null)
            {
                aprTranslate.curveRAD = "'" + apr.curveRAD + "'";
            }

            if (apr.doseLevel != null)
            {
                aprTranslate.doseLevel = "'" + apr.doseLevel + "'";
            }

            if (apr.exposureTechnique != null)
            {
                aprTranslate.exposureTechnique = "'" + apr.exposureTechnique + "'";
            }

            if (apr.filmScreen != null)
            {
                aprTranslate.filmScreen = "'" + apr.filmScreen + "'";
            }

            aprTranslate.fKv = "'" + apr.fKv + "'";
            aprTranslate.fKv = aprTranslate.fKv.Replace(',', '.');

            aprTranslate.fMa = "'" + apr.fMa + "'";
            aprTranslate.fMa = aprTranslate.fMa.Replace(',', '.');

            if (apr.focalSpot != null)
            {
                aprTranslate.focalSpot = "'" + apr.focalSpot + "'";
            }

            aprTranslate.kV = "'" + apr.kV + "'";
            aprTranslate.kV = aprTranslate.kV.Replace(',', '.');

            aprTranslate.mA = "'" + apr.mA + "'";
            aprTranslate.mA = aprTranslate.mA.Replace(',', '.');

            if (apr.mag != null)
            {
                aprTranslate.mag = "'" + apr.mag + "'";
            }

            aprTranslate.mas = "'" + apr.mas + "'";
            aprTranslate.mas = aprTranslate.mas.Replace(',', '.');

            if (apr.mode != null)
            {
                aprTranslate.mode = "'" + apr.mode + "'";
            }

            aprTranslate.ms = "'" + apr.ms + "'";
            aprTranslate.ms = aprTranslate.ms.Replace(',', '.');

            aprTranslate.opacityDensity = "'" + apr.opacityDensity + "'";
            aprTranslate.opacityDensity = aprTranslate.opacityDensity.Replace(',', '.');

            if (apr.patientPosition != null)
            {
                aprTranslate.patientPosition = "'" + apr.patientPosition + "'";
            }

            if (apr.patientType != null)
            {
                aprTranslate.patientType = "'" + apr.patientType + "'";
            }

            aprTranslate.PPS = "'" + apr.PPS + "'";
            aprTranslate.PPS = aprTranslate.PPS.Replace(',', '.');

            if (apr.viewPosition != null)
            {
                aprTranslate.viewPosition = "'" + apr.viewPosition + "'";
            }

            aprTranslate.centerAECEnabled = "'" + apr.centerAECEnabled + "'";
            aprTranslate.leftAECEnabled = "'" + apr.leftAECEnabled + "'";
            aprTranslate.rightAECEnabled = "'" + apr.rightAECEnabled + "'";
            aprTranslate.gridPresence = "'" + apr.gridPresence + "'";

            aprTranslate.collimatorAutomaticMode = "'" + apr.collimatorAutomaticMode + "'";

            if (apr.scanLength != null)
            {
                // For the scan fields, only axisPosition is stored, without any unit conversion.
                aprTranslate.scanLength = "'" + apr.scanLength.axisPosition + "'";
                aprTranslate.scanLength = aprTranslate.scanLength.Replace(',', '.');
            }

            if (apr.scanInterval != null)
            {
                aprTranslate.scanInterval = "'" + apr.scanInterval.axisPosition + "'";
                aprTranslate.scanInterval = aprTranslate.scanInterval.Replace(',', '.');
            }

            if (apr.scanAngle != null)
            {
                aprTranslate.scanAngle = "'" + apr.scanAngle.axisPosition + "'";
                aprTranslate.scanAngle = aprTranslate.scanAngle.Replace(',', '.');
            }

            if (apr.initialTOD != null)
            {
                aprTranslate.initialTOD = "'" + apr.initialTOD.axisPosition + "'";
                aprTranslate.initialTOD = aprTranslate.initialTOD.Replace(',', '.');
            }

            if (apr.nbScans != null)
            {
                aprTranslate.nbScans = "'" + apr.nbScans + "'";
                aprTranslate.nbScans = aprTranslate.nbScans.Replace(',', '.');
            }

            if (apr.tomofocal != null)
            {
                // tomofocal alone is divided by its unit's myMultiplyFactor before formatting. For
                // example, an axisPosition of 1000 with a factor of 10 gives '100'.
                aprTranslate.tomofocal = "'" + apr.tomofocal.axisPosition / apr.tomofocal.unit.myMultiplyFactor + "'";
                aprTranslate.tomofocal = aprTranslate.tomofocal.Replace(',', '.');
            }
                         

            return aprTranslate;
        }


        #endregion

        #region save query

        /// <summary>
        /// Records the statement with myCurrentVersion as text. Nothing is recorded when a test
        /// database is in use or an ID test is running.
        /// </summary>
        private void saveQuery(string query)
        {
            if (!this.isUsingTestDatabase && !this.isRunningIDTest)
            {
                this.saveQuery(query, myCurrentVersion + "");
            }
        }

        /// <summary>
        /// Sauvegarde une query SQL pour utilisation ultérieure
        /// </summary>
        /// <param name="query">Requête sql</param>
        private void saveQuery(string query, string version)
        {
            myLogs.saveDatabaseQuery(query, version);
        }

        #endregion

        #region image inversions chains

        /// <summary>
        /// Maps a patient-position code to horizontal and vertical inversion flags. The comparison
        /// is exact and case-sensitive, and patientPositionID must not be null because Equals is
        /// called on it. HFP flips horizontally, FFP flips both ways, FFDR, FFDL and FFS flip
        /// vertically, and HFDR, HFS and HFDL flip neither way. Any other code returns the
        /// ImageFlips object as constructed.
        /// </summary>
        public static ImageFlips getImageFlips(string patientPositionID)
        {
            ImageFlips currentFlips = new ImageFlips();

            if (patientPositionID.Equals("HFP"))
            {
                currentFlips.horizontalInversion = true;
                currentFlips.verticalInversion = false;
            }
            else if (patientPositionID.Equals("HFDR"))
            {
                currentFlips.horizontalInversion = false;
                currentFlips.verticalInversion = false;
            }
            else if (patientPositionID.Equals("FFDR"))
            {
                currentFlips.horizontalInversion = false;
                currentFlips.verticalInversion = true;
            }
            else if (patientPositionID.Equals("FFP"))
            {
                currentFlips.horizontalInversion = true;
                currentFlips.verticalInversion = true;
            }
            else if (patientPositionID.Equals("HFS"))
            {
                currentFlips.horizontalInversion = false;
                currentFlips.verticalInversion = false;
            }
            else if (patientPositionID.Equals("HFDL"))
            {
                currentFlips.horizontalInversion = false;
                currentFlips.verticalInversion = false;
            }
            else if (patientPositionID.Equals("FFDL"))
            {
                currentFlips.horizontalInversion = false;
                currentFlips.verticalInversion = true;
            }
            else if (patientPositionID.Equals("FFS"))
            {
                currentFlips.horizontalInversion = false;
                currentFlips.verticalInversion = true;
            }

            return currentFlips;
        }

        #endregion

        /// <summary>
        /// The connection is released only when disposing is true. A call from the finalizer passes
        /// false and so does not touch myConnection. Any failure during release is logged at level
        /// 1 and swallowed, so Dispose never throws.
        /// </summary>
        protected virtual void Dispose(Boolean disposing)
        {
            try
            {
                if (disposing && myConnection != null)
                {
                    myConnection.Dispose();
                }
            }
            catch (Exception e)
            {
                Logs.Instance.addLogEntry("Unable to dispose (PlatinumDataConnection) - " + PlatinumTools.getEntireExceptionMessage(e), 1);
            }
        }

        /// <summary>
        /// SuppressFinalize stops the finalizer from running a second, unneeded Dispose(false)
        /// after an explicit Dispose.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Reached only when Dispose was never called. It passes false so the finalizer leaves the
        /// managed connection alone.
        /// </summary>
        ~PlatinumDataConnection()
        {
            Dispose(false);

        }

        /// <summary>
        /// Handler signatures for the connection, database-version and script events. Events that
        /// report success or failure take BoolEventArgs, version events take IntEventArgs, and the
        /// rest take plain EventArgs.
        /// </summary>
        public delegate void CloseAllConnexionsHandler(object sender, BoolEventArgs e);

        public delegate void CurrentDatabaseVersionHandler(object sender, IntEventArgs e);

        public delegate void CurrentScriptVersionHandler(object sender, IntEventArgs e);

        public delegate void CurrentTestDatabaseVersionHandler(object sender, IntEventArgs e);

        public delegate void DatabaseConnectFailureHandler(object sender, EventArgs e);

        public delegate void DatabaseDroppedHandler(object sender, EventArgs e);

        public delegate void InitialScriptSuccessfulOnDatabaseHandler(object sender, BoolEventArgs e);

        public delegate void InitialScriptSuccessfulOnTestDatabaseHandler(object sender, BoolEventArgs e);

        public delegate void ModifiedScriptRecreationSucceededHandler(object sender, BoolEventArgs e);

        public delegate void OriginalScriptRecreationSucceededHandler(object sender, BoolEventArgs e);

        public delegate void ScriptTestSucceededHandler(object sender, BoolEventArgs e);

        public delegate void SequenceTestSucceededHandler(object sender, BoolEventArgs e);

        public delegate void TestDatabaseDroppedHandler(object sender, EventArgs e);

        public delegate void UpdateScriptSuccessfulOnDatabaseHandler(object sender, BoolEventArgs e);

        public delegate void UpdateScriptSuccessfulOnTestDatabaseHandler(object sender, BoolEventArgs e);
    }
}
