/*
 * Reads lookup data for the viewer: protocols, the server version string, lists of ID values from
 * single-column tables, workstations, workstation-to-imager pairings, and imager exam contexts
 * filtered by gene ID, table mode and imager. Each lookup checks the application's database status
 * and queries PostgreSQL through the shared connection when the status is unknown or true. Only
 * when the status is false does it fall back to the emergency XML file under rootPath, and some
 * lookups, such as protocols and the version, have no fallback. Reader rows are turned into domain
 * objects by private helpers, which map between database string IDs and integer IDs through
 * PlatinumIDs. The static gen methods at the end build option sets with fixed string values
 * instead of reading any source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using System.Xml;

using Npgsql;
using System.Collections.ObjectModel;


namespace PlatinumView
{
    public partial class PlatinumDataConnection : IDisposable
    {
        /// <summary>
        /// Joins PROTOCOL with TRAD_PROTOCOL and keeps the first protocol that fillProtocolHashset
        /// put into the collection. There is no emergency-file path here, so when the database
        /// status is false, or no row matches, the result is null from FirstOrDefault.
        /// </summary>
        public Protocol getProtocolByID(Int32 id)
        {
            Protocols myProtocols = new Protocols();

            // use database
            if (!myApp.getDatabaseStatus().HasValue || Convert.ToBoolean(myApp.getDatabaseStatus()))
            {
                // The id is an Int32, so it can only put digits, and a leading minus sign, into
                // the quoted literal in the WHERE clause.
                using (NpgsqlCommand command = new NpgsqlCommand("SELECT * FROM PROTOCOL, TRAD_PROTOCOL WHERE idprotocol = '" + id + "' AND protocol.idprotocol=trad_protocol.fk_idprotocol",
                                    myConnection))
                {
                    // Execution goes through getExecuteReader, and fillProtocolHashset consumes
                    // this reader; the using block disposes only the command.
                    NpgsqlDataReader dr = getExecuteReader(command);

                    fillProtocolHashset(dr, myProtocols);
                }
            }

            // If several rows match, for example one per TRAD_PROTOCOL row, only the first
            // protocol in the collection is returned.
            return myProtocols.FirstOrDefault();
        }

        /// <summary>
        /// Lists the protocols linked to a procedure through CORRESPONDS, ordered by sequenceorder
        /// and then by name. With the database status false it returns an empty collection, not
        /// null.
        /// </summary>
        public Protocols getProtocols(Procedure proc)
        {
            Protocols myProtocols = new Protocols();

            // use database
            if (!myApp.getDatabaseStatus().HasValue || Convert.ToBoolean(myApp.getDatabaseStatus()))
            {
                // The procedure's myId is concatenated as a quoted literal, so proc must not be
                // null or the concatenation throws before any query runs.
                using (NpgsqlCommand command = new NpgsqlCommand("SELECT * FROM " +
                                                                                   "PROTOCOL, TRAD_PROTOCOL, CORRESPONDS " +
                                                                                   "WHERE PROTOCOL.idprotocol=trad_protocol.fk_idprotocol " +
                                                                                   "AND PROTOCOL.idprotocol=corresponds.fk_idprotocol " +
                                                                                   "AND fk_idprocedure='" + proc.myId + "' " +
                                                                                   "ORDER BY sequenceorder, name",
                                    myConnection))
                {
                    NpgsqlDataReader dr = getExecuteReader(command);

                    fillProtocolHashset(dr, myProtocols);

                }
            }

            // Empty when the procedure has no CORRESPONDS rows or the database path was skipped.
            return myProtocols;
        }

        /// <summary>
        /// Same join as getProtocols(Procedure) with no procedure filter, ordered by name only. It
        /// is also empty, not null, when the database is off.
        /// </summary>
        public Protocols getProtocols()
        {
            Protocols myProtocols = new Protocols();

            // use database
            if (!myApp.getDatabaseStatus().HasValue || Convert.ToBoolean(myApp.getDatabaseStatus()))
            {
                using (NpgsqlCommand command = new NpgsqlCommand("SELECT * FROM PROTOCOL, TRAD_PROTOCOL WHERE PROTOCOL.idprotocol=trad_protocol.fk_idprotocol ORDER BY name",
                                    myConnection))
                {
                    NpgsqlDataReader dr = getExecuteReader(command);

                    fillProtocolHashset(dr, myProtocols);

                }
            }

            return myProtocols;
        }

        /// <summary>
        /// Returns the text of the first column of the first row of SELECT version(). Returns "???"
        /// when the database path is skipped or the query yields no row.
        /// </summary>
        public String getPostgresVersion()
        {
            // use database
            if (!myApp.getDatabaseStatus().HasValue || Convert.ToBoolean(myApp.getDatabaseStatus()))
            {
                using (NpgsqlCommand command = new NpgsqlCommand("SELECT version();",
                                    myConnection))
                {
                    NpgsqlDataReader dr = getExecuteReader(command);

                    // This loop runs at most once, because the body returns on the first row; it
                    // works as an if statement that also advances the reader.
                    while (dr.Read())
                    {
                        String version = dr.GetValue(0).ToString();
                        // The reader is closed before returning, because leaving the loop by
                        // return would otherwise skip the Close below.
                        dr.Close();
                        return version;
                    }
                    // Reached only when no row came back, so the reader is still closed on that
                    // path.
                    dr.Close();

                }
            }
            return "???";
        }


        /// <summary>
        /// Collects every value of one column of one table as strings, in the order the reader
        /// returns them, with no ORDER BY. The wrapper methods below call it with fixed table and
        /// column names. In emergency mode the columnName argument plays no part and the lookup
        /// goes by tableName alone.
        /// </summary>
        public ObservableCollection<String> getAvailableID(String tableName, String columnName)
        {
            ObservableCollection<String> allIds = new ObservableCollection<String>();

            // use database
            if (!myApp.getDatabaseStatus().HasValue || Convert.ToBoolean(myApp.getDatabaseStatus()))
            {
                // Table and column names cannot be bound as parameters, so they are spliced into
                // the text. This only works for the fixed names the wrappers pass.
                using (NpgsqlCommand command = new NpgsqlCommand("SELECT " + columnName + " FROM " + tableName + ";",
                                    myConnection))
                {
                    NpgsqlDataReader dr = getExecuteReader(command);
                    while (dr.Read())
                    {
                        // GetValue(0).ToString() turns every column type into text; a database
                        // NULL becomes DBNull, whose ToString gives an empty string.
                        String element = dr.GetValue(0).ToString();
                        allIds.Add(element);
                    }
                    // Closing here, before the using block disposes the command, frees the
                    // connection for the next reader.
                    dr.Close();
                }
                return allIds;
            }
            else // or emergency files
            {
                // Each emergency lookup reloads the XML from disk through getEmergencyFile, so a
                // missing file raises the XmlDocument.Load exception to the caller.
                return PlatinumTools.getEmergencyIDs(getEmergencyFile(), tableName);
            }
        }

        /// <summary>
        /// Each of these wrappers fixes one table/column pair for getAvailableID, so they share its
        /// database-or-emergency behaviour and its empty-list result.
        /// </summary>
        public ObservableCollection<String> getFilmScreens()
        {
            return getAvailableID("FILM_SCREEN", "idfilmscreen");
        }

        public ObservableCollection<String> getDoseLevels()
        {
            return getAvailableID("DOSE", "iddose");
        }

        public ObservableCollection<String> getCurves()
        {
            return getAvailableID("CURVE", "idcurve");
        }

        public ObservableCollection<String> getLateralities()
        {
            return getAvailableID("LATERALITY", "idlaterality");
        }

        public ObservableCollection<String> getPatientPositions()
        {
            return getAvailableID("PATIENT_POSITION", "idpatientposition");
        }

        public ObservableCollection<String> getPatientTypes()
        {
            return getAvailableID("PATIENT_TYPE", "idpatienttype");
        }

        public ObservableCollection<String> getMagnifications()
        {
            return getAvailableID("MAGNIFICATION", "idmagnification");
        }

        public ObservableCollection<String> getViewPosition()
        {
            return getAvailableID("VIEW_POSITION", "idviewposition");
        }

        public ObservableCollection<String> getScopyModes()
        {
            return getAvailableID("SCOPY_MODE", "idscopymode");
        }

        public ObservableCollection<String> getFocalSpots()
        {
            return getAvailableID("FOCAL_SPOT", "idfocalspot");
        }

        /// <summary>
        /// The table name is lower case here, unlike the other wrappers. PostgreSQL folds unquoted
        /// identifiers to lower case, so both forms name the same table.
        /// </summary>
        public ObservableCollection<String> getCollimatorFilters()
        {
            return getAvailableID("col_filter", "idcolfilter");
        }

        public ObservableCollection<String> getBodyParts()
        {
            return getAvailableID("BODY_PART", "idbodypart");
        }

        public ObservableCollection<String> getABS()
        {
            return getAvailableID("SCOPY_ABS", "idscopyabs");
        }

        public ObservableCollection<String> getModes()
        {
            return getAvailableID("TABLE_MODE", "idtablemode");
        }

        public ObservableCollection<String> getImagers()
        {
            return getAvailableID("IMAGER", "idimager");
        }

        /// <summary>
        /// Builds ImagerExamContext objects from a reader over the four-table join used by the
        /// context queries. Every row must carry resourceid, fk_geneid, fk_idtablemode and
        /// fk_idimager, or GetOrdinal throws. It consumes the reader fully and closes it, so
        /// callers must not read from it afterwards.
        /// </summary>
        private static ImagerExamContexts getContextsFromHashset(NpgsqlDataReader dr)
        {
            ImagerExamContexts toReturn = new ImagerExamContexts();

            while (dr.Read())
            {
                String cfg = dr.GetValue(dr.GetOrdinal("resourceid")).ToString();
                String gene = dr.GetValue(dr.GetOrdinal("fk_geneid")).ToString();
                String mode = dr.GetValue(dr.GetOrdinal("fk_idtablemode")).ToString();
                String imager = dr.GetValue(dr.GetOrdinal("fk_idimager")).ToString();

                // The database mode and imager strings are mapped to integer IDs through
                // PlatinumIDs. The gene ID is parsed with Convert.ToInt32, so a non-numeric value
                // throws a FormatException here.
                ImagerExamID id = new ImagerExamID(new WorkstationID(Convert.ToInt32(gene), PlatinumIDs.PlatinumModes.getMode(mode)), PlatinumIDs.PlatinumImagers.getImager(imager));

                // The imager and table-mode resources are looked up from the same mapped IDs, so
                // each context carries both the IDs and their matching resources.
                ImagerExamContext toAdd = new ImagerExamContext(cfg, id, PlatinumIDs.PlatinumImagers.getResource(PlatinumIDs.PlatinumImagers.getImager(imager)), PlatinumIDs.PlatinumModes.getResource(PlatinumIDs.PlatinumModes.getMode(mode)));
                toReturn.Add(toAdd);
            }
            dr.Close();

            return toReturn;
        }

        /// <summary>
        /// Finds the single context for one gene/mode/imager combination. The database path returns
        /// a result only when exactly one joined row matches, so zero or several matches both give
        /// null. The emergency path returns the first workstation pairing that has this gene and
        /// mode and lists the imager.
        /// </summary>
        public ImagerExamContext getContextByID(ImagerExamID id)
        {
            // use database
            if (!myApp.getDatabaseStatus().HasValue || Convert.ToBoolean(myApp.getDatabaseStatus()))
            {
                // Only the numeric geneID is inlined as a literal; imager and mode are bound as
                // parameters after being converted to their database string forms.
                String sqlCommdand = "SELECT * FROM WORKSTATION, TABLE_MODE, IMAGER, IMAGER_EXAMS " +
                "WHERE IMAGER_EXAMS.fk_geneid='" + id.geneID + "' AND IMAGER_EXAMS.fk_idimager=@imager AND IMAGER_EXAMS.fk_idtablemode=@mode " +
                "AND WORKSTATION.geneid = IMAGER_EXAMS.fk_geneid " +
                "AND WORKSTATION.fk_idtablemode = IMAGER_EXAMS.fk_idtablemode " +
                "AND IMAGER.idimager = IMAGER_EXAMS.fk_idimager " +
                "AND TABLE_MODE.idtablemode = IMAGER_EXAMS.fk_idtablemode;";

                using (NpgsqlCommand command = new NpgsqlCommand(sqlCommdand,
                                    myConnection))
                {
                    // The "" + prefix forces the converted imager to a string, so the parameter is
                    // sent as text to compare against the fk_idimager column.
                    command.Parameters.AddWithValue("@imager", "" + PlatinumIDs.PlatinumImagers.getDatabaseImager(id.myImager));
                    command.Parameters.AddWithValue("@mode", "" + PlatinumIDs.PlatinumModes.getDatabaseMode(id.tableMode));

                    NpgsqlDataReader dr = getExecuteReader(command);

                    ImagerExamContexts results = getContextsFromHashset(dr);

                    // A count other than one falls through to the null return at the end, even if
                    // rows were read.
                    if (results.Count() == 1)
                    {
                        return results.First();
                    }

                }
            }
            else
            {// or emergency files
                // Stitching workstations are included so that a context on a stitching mode can
                // still be found offline.
                WorkstationsImagerPairs allCombinations = getWorkstationsImagerPairs(true);

                foreach (WorkstationsImagerPair workstationImager in allCombinations)
                {
                    // All three parts of the ID must match: the imager must be in the pair's
                    // availableImagers set, and the workstation's gene ID and table mode must both
                    // equal the requested ones.
                    if (workstationImager.availableImagers.Contains(id.myImager) && workstationImager.workstation.myID.geneID == id.geneID && workstationImager.workstation.myID.tableMode == id.tableMode)
                    {
                        // The workstation supplies the resource ID and table-mode resource, and
                        // the imager resource comes from PlatinumIDs, which mirrors what
                        // getContextsFromHashset builds from a database row.
                        ImagerExamContext toAdd = new ImagerExamContext(workstationImager.workstation.myResourceId, id, PlatinumIDs.PlatinumImagers.getResource(id.myImager), workstationImager.workstation.tableModeResource);
                        return toAdd;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Looks up one workstation by gene ID and table mode and returns null when none matches.
        /// If several rows or entries match, the last one seen wins, because each match overwrites
        /// toReturn.
        /// </summary>
        public Workstation getWorkstationByID(WorkstationID id)
        {
            Workstation toReturn = null;

            // use database
            if (!myApp.getDatabaseStatus().HasValue || Convert.ToBoolean(myApp.getDatabaseStatus()))
            {
                using (NpgsqlCommand command = new NpgsqlCommand("SELECT * FROM workstation, table_mode " +
                                                                                  "WHERE geneid='" + id.geneID + "' " +
                                                                                  "AND fk_idtablemode=@mode " +
                                                                                  "AND (workstation.fk_idtablemode = table_mode.idtablemode);",
                                    myConnection))
                {
                    command.Parameters.AddWithValue("@mode", "" + PlatinumIDs.PlatinumModes.getDatabaseMode(id.tableMode));

                    NpgsqlDataReader dr = getExecuteReader(command);

                    // getWorkstationsFromHashset also closes the reader, so nothing else reads
                    // from dr after this loop.
                    foreach (Workstation korb in getWorkstationsFromHashset(dr))
                    {
                        toReturn = korb;
                    }

                }
            }
            else
            {// or emergency files
                // Offline, this scans the full emergency workstation list, stitching included, and
                // compares whole IDs with Equals.
                foreach (Workstation korb in getWorkstations())
                {

                    if (korb.myID.Equals(id))
                        toReturn = korb;
                }

            }

            return toReturn;
        }

        /// <summary>
        /// The public overload always includes stitching workstations.
        /// </summary>
        public Workstations getWorkstations()
        {
            return getWorkstations(true);
        }

        /// <summary>
        /// Reads all workstations joined to their table mode. Passing false adds a filter that
        /// drops rows whose fk_idtablemode is 'stitching'. The emergency path ignores
        /// includeStitching and returns every workstation from the XML file.
        /// </summary>
        private Workstations getWorkstations(bool includeStitching)
        {

            // use database
            if (!myApp.getDatabaseStatus().HasValue || Convert.ToBoolean(myApp.getDatabaseStatus()))
            {
                String sqlCommand = "";

                if (includeStitching)
                {
                    sqlCommand = "SELECT * FROM workstation, table_mode WHERE (workstation.fk_idtablemode = table_mode.idtablemode);";
                }
                else
                {
                    sqlCommand = "SELECT * FROM workstation, table_mode " +
                                            "WHERE (workstation.fk_idtablemode = table_mode.idtablemode) " +
                                            "AND workstation.fk_idtablemode != 'stitching';";
                }

                Workstations toReturn = null;

                using (NpgsqlCommand command = new NpgsqlCommand(sqlCommand,
                                    myConnection))
                {
                    NpgsqlDataReader dr = getExecuteReader(command);

                    toReturn = getWorkstationsFromHashset(dr);

                }

                return toReturn;
            }
            else
            {// or emergency files
                // getEmergencyWorkstations yields pairs, and getWorkstations() on that result
                // reduces them to the workstation list.
                return PlatinumTools.getEmergencyWorkstations(getEmergencyFile()).getWorkstations();
            }

        }
        /// <summary>
        /// Loads the emergency XML fresh on every call from rootPath joined with a backslash, so
        /// rootPath is expected without a trailing separator. XmlDocument.Load throws if the file
        /// is missing or malformed.
        /// </summary>
        private XmlDocument getEmergencyFile()
        {
            String workstationXMLPath = rootPath + @"\emergencyWorkstations2.xml";

            XmlDocument doc = new XmlDocument();
            doc.Load(workstationXMLPath);

            return doc;
        }

        /// <summary>
        /// Pairs each workstation with the set of imagers that have IMAGER_EXAMS rows for its gene
        /// ID and table mode. With includeStitching false, stitching-mode workstations are left
        /// out. The emergency path loads the same XML file directly, ignores includeStitching and
        /// returns the pairs that PlatinumTools parses from it.
        /// </summary>
        public WorkstationsImagerPairs getWorkstationsImagerPairs(bool includeStitching)
        {
            // use database
            if (!myApp.getDatabaseStatus().HasValue || Convert.ToBoolean(myApp.getDatabaseStatus()))
            {
                String sqlCommand = "";

                if (includeStitching)
                {
                    // The join yields one row per workstation/imager exam, so a workstation with
                    // three imagers appears three times. The helper then folds those rows back
                    // into one pair.
                    sqlCommand = "SELECT * FROM workstation, table_mode, imager_exams WHERE (workstation.fk_idtablemode = table_mode.idtablemode) AND (workstation.fk_idtablemode = imager_exams.fk_idtablemode) AND (workstation.geneid = imager_exams.fk_geneid);";
                }
                else
                {
                    sqlCommand = "SELECT * FROM workstation, table_mode, imager_exams WHERE (workstation.fk_idtablemode = table_mode.idtablemode) AND (workstation.fk_idtablemode = imager_exams.fk_idtablemode) AND (workstation.geneid = imager_exams.fk_geneid) AND workstation.fk_idtablemode != 'stitching';";
                }

                WorkstationsImagerPairs toReturn = null;

                using (NpgsqlCommand command = new NpgsqlCommand(sqlCommand,
                                    myConnection))
                {
                    NpgsqlDataReader dr = getExecuteReader(command);

                    toReturn = getWorkstationsImagerPairsFromHashset(dr);

                }

                return toReturn;
            }
            else
            {// or emergency files

                // Builds the same path as getEmergencyFile, so the two must be kept in step if the
                // file name changes.
                String workstationXMLPath = rootPath + @"\emergencyWorkstations2.xml";

                XmlDocument doc = new XmlDocument();
                doc.Load(workstationXMLPath);

                return PlatinumTools.getEmergencyWorkstations(doc);
            }
        }

        /// <summary>
        /// Lists contexts for one table mode and one imager across all gene IDs. Both filters are
        /// bound as parameters after conversion to database strings. The emergency path walks every
        /// workstation pair, stitching included, keeps those with the mode, and adds a context only
        /// where the imager is listed.
        /// </summary>
        public ImagerExamContexts getContextsByModeImager(Int32 mode, Int32 imager)
        {
            // use database
            if (!myApp.getDatabaseStatus().HasValue || Convert.ToBoolean(myApp.getDatabaseStatus()))
            {
                using (NpgsqlCommand command = new NpgsqlCommand("SELECT * FROM WORKSTATION, TABLE_MODE, IMAGER, IMAGER_EXAMS " +
                                                                                 "WHERE IMAGER_EXAMS.fk_idtablemode=@mode " +
                                                                                 "AND IMAGER_EXAMS.fk_idimager=@imager " +
                                                                                 "AND WORKSTATION.geneid = IMAGER_EXAMS.fk_geneid " +
                                                                                 "AND WORKSTATION.fk_idtablemode = IMAGER_EXAMS.fk_idtablemode " +
                                                                                 "AND IMAGER.idimager = IMAGER_EXAMS.fk_idimager " +
                                                                                 "AND TABLE_MODE.idtablemode = IMAGER_EXAMS.fk_idtablemode;",
                                    myConnection))
                {
                    command.Parameters.AddWithValue("@mode", "" + PlatinumIDs.PlatinumModes.getDatabaseMode(mode));
                    command.Parameters.AddWithValue("@imager", "" + PlatinumIDs.PlatinumImagers.getDatabaseImager(imager));

                    NpgsqlDataReader dr = getExecuteReader(command);

                    ImagerExamContexts myResults = getContextsFromHashset(dr);

                    // Returning from inside using still disposes the command; the reader was
                    // already closed by getContextsFromHashset.
                    return myResults;
                }
            }
            else
            {// or emergency files
                ImagerExamContexts myResults = new ImagerExamContexts();

                foreach (WorkstationsImagerPair wip in getWorkstationsImagerPairs(true))
                {
                    if (wip.workstation.myID.tableMode == mode)
                    {
                        // availableImagers is a HashSet, so the loop finds the imager at most once
                        // per workstation. The result therefore holds at most one context per
                        // workstation.
                        foreach (int iName in wip.availableImagers)
                        {
                            if (iName == imager)
                            {
                                ImagerExamID id = new ImagerExamID(wip.workstation.myID, imager);
                                ImagerExamContext myNS = new ImagerExamContext(wip.workstation.myResourceId, id, PlatinumIDs.PlatinumImagers.getResource(id.myImager), wip.workstation.tableModeResource);
                                myResults.Add(myNS);
                            }
                        }
                    }
                }

                return myResults;
            }

        }

        /// <summary>
        /// Lists contexts for one gene ID and one imager across all table modes. The gene ID is a
        /// Byte, so the inlined literal can only be digits from 0 to 255; the imager is a converted
        /// parameter.
        /// </summary>
        public ImagerExamContexts getContextsByGeneImager(Byte geneID, Int32 imager)
        {
            // use database
            if (!myApp.getDatabaseStatus().HasValue || Convert.ToBoolean(myApp.getDatabaseStatus()))
            {
                using (NpgsqlCommand command = new NpgsqlCommand("SELECT * FROM WORKSTATION, TABLE_MODE, IMAGER, IMAGER_EXAMS " +
                                                                                "WHERE IMAGER_EXAMS.fk_geneid='" + geneID + "' " + 
                                                                                "AND IMAGER_EXAMS.fk_idimager=@imager " +
                                                                                "AND WORKSTATION.geneid = IMAGER_EXAMS.fk_geneid " +
                                                                                "AND WORKSTATION.fk_idtablemode = IMAGER_EXAMS.fk_idtablemode " +
                                                                                "AND IMAGER.idimager = IMAGER_EXAMS.fk_idimager " +
                                                                                "AND TABLE_MODE.idtablemode = IMAGER_EXAMS.fk_idtablemode;",
                                    myConnection))
                {
                    command.Parameters.AddWithValue("@imager", "" + PlatinumIDs.PlatinumImagers.getDatabaseImager(imager));

                    NpgsqlDataReader dr = getExecuteReader(command);

                    ImagerExamContexts myResults = getContextsFromHashset(dr);

                    return myResults;
                }
            }
            else
            {// or emergency files
                ImagerExamContexts myResults = new ImagerExamContexts();

                foreach (WorkstationsImagerPair wip in getWorkstationsImagerPairs(true))
                {
                    // Offline filtering mirrors the SQL: the gene ID must match, and the inner
                    // loop then keeps only the requested imager.
                    if (wip.workstation.myID.geneID == geneID)
                    {
                        foreach (int iName in wip.availableImagers)
                        {
                            if (iName == imager)
                            {
                                ImagerExamID id = new ImagerExamID(wip.workstation.myID, imager);
                                ImagerExamContext myNS = new ImagerExamContext(wip.workstation.myResourceId, id, PlatinumIDs.PlatinumImagers.getResource(id.myImager), wip.workstation.tableModeResource);
                                myResults.Add(myNS);
                            }
                        }
                    }
                }

                return myResults;
            }
        }

        /// <summary>
        /// Lists every context of one workstation, identified by table mode and gene ID, one per
        /// imager that has exams on it.
        /// </summary>
        public ImagerExamContexts getContextsByModeGene(Int32 mode, Byte geneID)
        {
            // use database
            if (!myApp.getDatabaseStatus().HasValue || Convert.ToBoolean(myApp.getDatabaseStatus()))
            {
                using (NpgsqlCommand command = new NpgsqlCommand("SELECT * FROM WORKSTATION, TABLE_MODE, IMAGER, IMAGER_EXAMS " +
                                                                               "WHERE IMAGER_EXAMS.fk_idtablemode=@mode " + 
                                                                               "AND IMAGER_EXAMS.fk_geneid='" + geneID + "' " + 
                                                                               "AND WORKSTATION.geneid = IMAGER_EXAMS.fk_geneid " +
                                                                               "AND WORKSTATION.fk_idtablemode = IMAGER_EXAMS.fk_idtablemode " +
                                                                               "AND IMAGER.idimager = IMAGER_EXAMS.fk_idimager " +
                                                                               "AND TABLE_MODE.idtablemode = IMAGER_EXAMS.fk_idtablemode;",
                                    myConnection))
                {
                    command.Parameters.AddWithValue("@mode", "" + PlatinumIDs.PlatinumModes.getDatabaseMode(mode));

                    NpgsqlDataReader dr = getExecuteReader(command);

                    ImagerExamContexts myResults = getContextsFromHashset(dr);

                    return myResults;
                }
            }
            else
            {// or emergency files
                ImagerExamContexts myResults = new ImagerExamContexts();

                foreach (WorkstationsImagerPair wip in getWorkstationsImagerPairs(true))
                {
                    // Both mode and gene must match. Every imager in the set then yields a
                    // context, because there is no imager filter here.
                    if (wip.workstation.myID.tableMode == mode && wip.workstation.myID.geneID == geneID)
                    {
                        foreach (int iName in wip.availableImagers)
                        {
                            // The ImagerExamID reuses the workstation's own ID and adds the imager
                            // from the set, so each context differs only by imager.
                            ImagerExamID id = new ImagerExamID(wip.workstation.myID, iName);
                            ImagerExamContext myNS = new ImagerExamContext(wip.workstation.myResourceId, id, PlatinumIDs.PlatinumImagers.getResource(id.myImager), wip.workstation.tableModeResource);
                            myResults.Add(myNS);
                        }
                    }
                }

                return myResults;
            }
        }

        /// <summary>
        /// Lists contexts for every table mode and imager of one gene ID. Offline, every imager of
        /// each matching workstation produces a context.
        /// </summary>
        public ImagerExamContexts getContextsByGeneID(Byte id)
        {
            // use database
            if (!myApp.getDatabaseStatus().HasValue || Convert.ToBoolean(myApp.getDatabaseStatus()))
            {
                using (NpgsqlCommand command = new NpgsqlCommand("SELECT * FROM WORKSTATION, TABLE_MODE, IMAGER, IMAGER_EXAMS " +
                                                                                "WHERE IMAGER_EXAMS.fk_geneid='" + id + "' " +
                                                                                "AND WORKSTATION.geneid = IMAGER_EXAMS.fk_geneid " +
                                                                                "AND WORKSTATION.fk_idtablemode = IMAGER_EXAMS.fk_idtablemode " +
                                                                                "AND IMAGER.idimager = IMAGER_EXAMS.fk_idimager " +
                                                                                "AND TABLE_MODE.idtablemode = IMAGER_EXAMS.fk_idtablemode;",
                                    myConnection))
                {
                    NpgsqlDataReader dr = getExecuteReader(command);

                    ImagerExamContexts myResults = getContextsFromHashset(dr);

                    return myResults;
                }
            }
            else
            {// or emergency files
                ImagerExamContexts myResults = new ImagerExamContexts();

                foreach (WorkstationsImagerPair wip in getWorkstationsImagerPairs(true))
                {
                    if (wip.workstation.myID.geneID == id)
                    {
                        foreach (int iName in wip.availableImagers)
                        {
                            ImagerExamID myID = new ImagerExamID(wip.workstation.myID, iName);
                            ImagerExamContext myNS = new ImagerExamContext(wip.workstation.myResourceId, myID, PlatinumIDs.PlatinumImagers.getResource(myID.myImager), wip.workstation.tableModeResource);
                            myResults.Add(myNS);
                        }
                    }
                }

                return myResults;
            }
        }

        /// <summary>
        /// Lists contexts for one table mode across all gene IDs and imagers. The mode is converted
        /// to its database string and bound as a parameter.
        /// </summary>
        public ImagerExamContexts getContextsByMode(Int32 mode)
        {
            // use database
            if (!myApp.getDatabaseStatus().HasValue || Convert.ToBoolean(myApp.getDatabaseStatus()))
            {
                using (NpgsqlCommand command = new NpgsqlCommand("SELECT * FROM WORKSTATION, TABLE_MODE, IMAGER, IMAGER_EXAMS " + 
                                                                                "WHERE IMAGER_EXAMS.fk_idtablemode=@mode " +
                                                                                        "AND WORKSTATION.geneid = IMAGER_EXAMS.fk_geneid " +
                                                                                        "AND WORKSTATION.fk_idtablemode = IMAGER_EXAMS.fk_idtablemode " +
                                                                                        "AND IMAGER.idimager = IMAGER_EXAMS.fk_idimager " +
                                                                                        "AND TABLE_MODE.idtablemode = IMAGER_EXAMS.fk_idtablemode;",
                                    myConnection))
                {
                    command.Parameters.AddWithValue("@mode", "" + PlatinumIDs.PlatinumModes.getDatabaseMode(mode));

                    NpgsqlDataReader dr = getExecuteReader(command);

                    ImagerExamContexts myResults = getContextsFromHashset(dr);

                    return myResults;
                }
            }
            else
            {// or emergency files
                ImagerExamContexts myResults = new ImagerExamContexts();

                foreach (WorkstationsImagerPair wip in getWorkstationsImagerPairs(true))
                {
                    // Each workstation with this table mode contributes one context per available
                    // imager. For example, two workstations with two imagers each give four
                    // contexts.
                    if (wip.workstation.myID.tableMode == mode)
                    {
                        foreach (int iName in wip.availableImagers)
                        {
                            ImagerExamID id = new ImagerExamID(wip.workstation.myID, iName);
                            ImagerExamContext myNS = new ImagerExamContext(wip.workstation.myResourceId, id, PlatinumIDs.PlatinumImagers.getResource(id.myImager), wip.workstation.tableModeResource);
                            myResults.Add(myNS);
                        }
                    }
                }

                return myResults;
            }
        }

        /// <summary>
        /// Lists contexts for one imager across every workstation. In the offline path, every pair
        /// is scanned and a context is added wherever the imager appears in the set.
        /// </summary>
        public ImagerExamContexts getContextsByImager(Int32 imager)
        {
            // use database
            if (!myApp.getDatabaseStatus().HasValue || Convert.ToBoolean(myApp.getDatabaseStatus()))
            {
                using (NpgsqlCommand command = new NpgsqlCommand("SELECT * FROM WORKSTATION, TABLE_MODE, IMAGER, IMAGER_EXAMS " + 
                                                                                "WHERE IMAGER_EXAMS.fk_idimager=@imager " + 
                                                                                "AND WORKSTATION.geneid = IMAGER_EXAMS.fk_geneid " +
                                                                                "AND WORKSTATION.fk_idtablemode = IMAGER_EXAMS.fk_idtablemode " +
                                                                                "AND IMAGER.idimager = IMAGER_EXAMS.fk_idimager " +
                                                                                "AND TABLE_MODE.idtablemode = IMAGER_EXAMS.fk_idtablemode;",
                                    myConnection))
                {
                    command.Parameters.AddWithValue("@imager", "" + PlatinumIDs.PlatinumImagers.getDatabaseImager(imager));

                    NpgsqlDataReader dr = getExecuteReader(command);

                    ImagerExamContexts myResults = getContextsFromHashset(dr);

                    return myResults;
                }
            }
            else
            {// or emergency files
                ImagerExamContexts myResults = new ImagerExamContexts();

                foreach (WorkstationsImagerPair wip in getWorkstationsImagerPairs(true))
                {
                    foreach (int iName in wip.availableImagers)
                    {
                        if (iName == imager)
                        {
                            ImagerExamID id = new ImagerExamID(wip.workstation.myID, imager);
                            ImagerExamContext myNS = new ImagerExamContext(wip.workstation.myResourceId, id, PlatinumIDs.PlatinumImagers.getResource(id.myImager), wip.workstation.tableModeResource);
                            myResults.Add(myNS);
                        }
                    }
                }

                return myResults;
            }
        }

        /// <summary>
        /// Turns workstation rows into Workstation objects, one per row, with no de-duplication. It
        /// needs the resourceid, fk_idtablemode and geneid columns, and closes the reader when
        /// done.
        /// </summary>
        private static Workstations getWorkstationsFromHashset(NpgsqlDataReader dr)
        {
            Workstations toReturn = new Workstations();

            while (dr.Read())
            {
                // workstation data
                String configName = dr.GetValue(dr.GetOrdinal("resourceid")).ToString();
                String tableMode = dr.GetValue(dr.GetOrdinal("fk_idtablemode")).ToString();
                // geneid is read as text and later parsed with Convert.ToByte, so a value above
                // 255 throws an OverflowException and a non-numeric value throws a
                // FormatException.
                String geneID = dr.GetValue(dr.GetOrdinal("geneid")).ToString();

                // The database mode string is mapped to its integer ID once and reused for both
                // the WorkstationID and the resource lookup.
                Int32 PlatinumTableMode = PlatinumIDs.PlatinumModes.getMode(tableMode);

                Workstation myWorkstation = new Workstation(configName, new WorkstationID(Convert.ToByte(geneID), PlatinumTableMode), PlatinumIDs.PlatinumModes.getResource(PlatinumTableMode));

                toReturn.Add(myWorkstation);
            }
            dr.Close();

            return toReturn;
        }

        /// <summary>
        /// Folds workstation/imager-exam rows into one pair per workstation ID, which is gene plus
        /// mode. Each row's imager is added to the pair's availableImagers set. Finding the pair is
        /// a linear scan of the pairs built so far, so the cost grows with rows times workstations.
        /// </summary>
        private static WorkstationsImagerPairs getWorkstationsImagerPairsFromHashset(NpgsqlDataReader dr)
        {
            WorkstationsImagerPairs toReturn = new WorkstationsImagerPairs();

            while (dr.Read())
            {
                // workstation data
                String configName = dr.GetValue(dr.GetOrdinal("resourceid")).ToString();
                String tableMode = dr.GetValue(dr.GetOrdinal("fk_idtablemode")).ToString();
                String geneID = dr.GetValue(dr.GetOrdinal("geneid")).ToString();

                String pfk_imager = dr.GetValue(dr.GetOrdinal("fk_idimager")).ToString();

                bool found = false;

                // The grouping key is the WorkstationID rebuilt from gene and mode, and pairs are
                // matched with Equals, not by reference.
                WorkstationID roomID = new WorkstationID(Convert.ToByte(geneID), PlatinumIDs.PlatinumModes.getMode(tableMode));
                // add imager to the list of available ones for the workstation
                foreach (WorkstationsImagerPair wip in toReturn)
                {
                    if (wip.workstation.myID.Equals(roomID))
                    {
                        found = true;
                        // Adding to the HashSet ignores duplicates. For example, rows (gene 3,
                        // mode m, imager X), (3, m, Y), (3, m, X) leave one pair holding {X, Y}.
                        wip.availableImagers.Add(PlatinumIDs.PlatinumImagers.getImager((pfk_imager)));
                    }
                }

                if (!found)
                {
                    // Only the first row seen for a workstation sets its resourceid and mode
                    // resource; later rows for the same ID contribute only their imager.
                    WorkstationsImagerPair wip = new WorkstationsImagerPair(new Workstation(configName, roomID, PlatinumIDs.PlatinumModes.getResource(PlatinumIDs.PlatinumModes.getMode(tableMode))), new HashSet<Int32>());
                    wip.availableImagers.Add(PlatinumIDs.PlatinumImagers.getImager(pfk_imager));

                    toReturn.Add(wip);
                }
            }
            dr.Close();

            return toReturn;
        }

        /// <summary>
        /// Same getAvailableID pattern as the other wrappers, for the EXPOSURE_TECHNIQUE table.
        /// </summary>
        public ObservableCollection<String> getExposureTechniques()
        {
            return getAvailableID("EXPOSURE_TECHNIQUE", "idexposuretechnique");
        }

        #region gens

        /// <summary>
        /// Fills the focal-spot options with fixed values and marks all three selectable. The
        /// object comes from PlatinumTools and is changed in place before it is returned.
        /// </summary>
        public static FocalSpots getGenFocalSpots()
        {
            FocalSpots myFoc = PlatinumTools.getFocalSpotsInstance();
            myFoc.small.value = "SMALL";
            myFoc.small.canBeSelected = true;

            myFoc.micro.value = "MICRO";
            myFoc.micro.canBeSelected = true;

            myFoc.large.value = "LARGE";
            myFoc.large.canBeSelected = true;

            return myFoc;
        }

		/// <summary>
		/// Sets the four exposure-technique options to fixed strings, each selectable, on the
		/// instance that PlatinumTools supplies.
		/// </summary>
		public static ExposureTechniques getGenExposureTechniques()
        {
            ExposureTechniques myExpTech = PlatinumTools.getExposureTechniquesInstance();

            myExpTech.AECmA.value = "AEC_ODMA";
            myExpTech.AECmA.canBeSelected = true;

            myExpTech.mAmS.value = "MAMS";
            myExpTech.mAmS.canBeSelected = true;

            myExpTech.mAs.value = "MAS";
            myExpTech.mAs.canBeSelected = true;

            myExpTech.AECAuto.value = "AEC_OD";
            myExpTech.AECAuto.canBeSelected = true;

            return myExpTech;
        }

        /// <summary>
        /// Sets the three fluoroscopy ABS options to fixed strings and makes each one selectable.
        /// The inactive option uses the value "OFF".
        /// </summary>
        public static FluoroABS getGenFluoroscopyABS()
        {
            FluoroABS myFluoroABS = PlatinumTools.getFluoroABSInstance();
            myFluoroABS.inactive.value = "OFF";
            myFluoroABS.inactive.canBeSelected = true;

            myFluoroABS.kv.value = "ON_KV";
            myFluoroABS.kv.canBeSelected = true;

            myFluoroABS.kvMa.value = "ON_KVMA";
            myFluoroABS.kvMa.canBeSelected = true;

            return myFluoroABS;
        }

        /// <summary>
        /// Fills all five fluoroscopy mode options with fixed strings and marks each selectable.
        /// The disabled entry uses the value "OFF".
        /// </summary>
        public static FluoroModes getGenFluoroscopyModes()
        {
            FluoroModes myFluoroModes = PlatinumTools.getFluoroModesInstance();
            myFluoroModes.continuous.value = "CONT";
            myFluoroModes.continuous.canBeSelected = true;

            myFluoroModes.HLContinuous.value = "HLCONT";
            myFluoroModes.HLContinuous.canBeSelected = true;

            myFluoroModes.disabled.value = "OFF";
            myFluoroModes.disabled.canBeSelected = true;

            myFluoroModes.pulsed.value = "PULSE";
            myFluoroModes.pulsed.canBeSelected = true;

            myFluoroModes.HLPulsed.value = "HLPULSE";
            myFluoroModes.HLPulsed.canBeSelected = true;

            return myFluoroModes;
        }

        /// <summary>
        /// Magnification values are stored as strings: three are digits and the smallest size is
        /// "Nominal", so callers must compare them as text, not as numbers.
        /// </summary>
        public static Magnifications getGenMagnifications()
        {
            Magnifications myMags = PlatinumTools.getMagnificationsInstance();

            myMags.bigSize.value = "2";
            myMags.bigSize.canBeSelected = true;

            myMags.entireSize.value = "3";
            myMags.entireSize.canBeSelected = true;

            myMags.mediumSize.value = "1";
            myMags.mediumSize.canBeSelected = true;

            myMags.smallSize.value = "Nominal";
            myMags.smallSize.canBeSelected = true;

            return myMags;
        }

        /// <summary>
        /// Builds a new, enabled FluoroCurve with options valued "0" to "3", all selectable.
        /// </summary>
        public static FluoroCurve getGenCurves()
        {
            // The nested initializers such as disabled = { ... } set properties on objects the
            // FluoroCurve constructor already created; they do not create them, so a null member
            // here would throw a NullReferenceException.
            FluoroCurve myCurve = new FluoroCurve() { isEnabled = true, disabled = { canBeSelected = true, value = "0" }, one = { canBeSelected = true, value = "1" }, two = { canBeSelected = true, value = "2" }, three = { canBeSelected = true, value = "3" } };

            return myCurve;
        }

        /// <summary>
        /// Builds a new, enabled FluoroDose in the same way as getGenCurves, but with three options
        /// whose values start at "1" instead of "0".
        /// </summary>
        public static FluoroDose getGenDoses()
        {
            // As with the curve, the nested initializers need disabled, one and two to already
            // exist on the new FluoroDose instance.
            FluoroDose myDose = new FluoroDose() { isEnabled = true, disabled = { canBeSelected = true, value = "1" }, one = { canBeSelected = true, value = "2" }, two = { canBeSelected = true, value = "3" } };

            return myDose;
        }
        #endregion
    }
}
