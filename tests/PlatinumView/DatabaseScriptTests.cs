/*
 * Checks the shipped PlatinumDataScript.sql against the program's constants, using a PostgreSQL
 * cluster that IClassFixture builds once for the whole test class. The fixture finds the server
 * binaries and starts a cluster on a free loopback port. It then creates platinumdata and runs the
 * script into it. The tests check the VERSION row, and use reflection to check that each
 * PlatinumIDs code exists in its lookup table. They also round-trip the stored table modes and
 * imagers through the PlatinumIDs converters. Without binaries the fixture leaves ConnectionString
 * null, and every test returns before asserting, so it passes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Npgsql;
using PlatinumIDs = PlatinumView.PlatinumIDs;
using Xunit;

namespace Tests.PlatinumView
{
    /// <summary>
    /// A throw-away PostgreSQL cluster on 127.0.0.1 (free port, temporary folder) holding one
    /// database built from the base script the program ships, PlatinumDataScript.sql.
    /// Without the server binaries the tests that need it return at once.
    /// </summary>
    public sealed class PlatinumDatabaseFixture : IDisposable
    {
        /// <summary>
        /// Stays null when no binaries were found; Available reports exactly that.
        /// </summary>
        public readonly string ConnectionString;
        public readonly string ScriptPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PlatinumDataScript.sql");
        private readonly string binaries, folder;

        public PlatinumDatabaseFixture()
        {
            // Tries /usr/local/bin first, then each /usr/lib/postgresql/<name>/bin in descending
            // string order, taking the first folder holding initdb, pg_ctl and postgres.
            binaries = new[] { "/usr/local/bin" }
                .Concat(Directory.Exists("/usr/lib/postgresql") ? Directory.GetDirectories("/usr/lib/postgresql").OrderByDescending(d => d).Select(d => d + "/bin") : new string[0])
                .FirstOrDefault(d => File.Exists(d + "/initdb") && File.Exists(d + "/pg_ctl") && File.Exists(d + "/postgres"));
            if (binaries == null)
                return;
            folder = Path.Combine(Path.GetTempPath(), "platinumDatabase-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            // PostgreSQL's server tools refuse to run as root, so under root the folder is handed
            // to the postgres user and the tools run through runuser.
            bool root = Environment.UserName == "root";
            if (root)
                Run("chown", "postgres \"" + folder + "\"", false);
            // Trust authentication for user platinum is why the connection string carries no
            // password.
            Run(binaries + "/initdb", "-D \"" + folder + "/data\" -U platinum --auth=trust -E UTF8", root);
            // -w waits until the server accepts connections; -k puts its socket in the temporary
            // folder; fsync=off trades durability for speed in a cluster that is deleted
            // afterwards.
            Run(binaries + "/pg_ctl", "-D \"" + folder + "/data\" -l \"" + folder + "/log\" -w -o \"-p " + port + " -k " + folder + " -c listen_addresses=127.0.0.1 -c fsync=off\" start", root);
            // Ends with ";" so Open can append the database name; pooling is off so each closed
            // connection really disconnects.
            ConnectionString = "Pooling=false;Server=127.0.0.1;Port=" + port + ";User ID=platinum;CommandTimeout=60;";
            // platinumdata does not exist yet, so it is created from a connection to the built-in
            // postgres database.
            using (NpgsqlConnection c = Open("postgres"))
            using (NpgsqlCommand create = new NpgsqlCommand("CREATE DATABASE platinumdata ENCODING = 'UTF8';", c))
                create.ExecuteNonQuery();
            // The whole script goes as one command text and runs in one ExecuteNonQuery call.
            using (NpgsqlConnection c = Open("platinumdata"))
            using (NpgsqlCommand script = new NpgsqlCommand(File.ReadAllText(ScriptPath), c))
                script.ExecuteNonQuery();
        }

        public bool Available { get { return ConnectionString != null; } }

        /// <summary>
        /// Returns an open connection that the caller must dispose.
        /// </summary>
        public NpgsqlConnection Open(string database)
        {
            NpgsqlConnection c = new NpgsqlConnection(ConnectionString + "Database=" + database + ";");
            c.Open();
            return c;
        }

        /// <summary>
        /// Both streams are read to the end before waiting; a non-zero exit throws with that
        /// combined output. /tmp as working directory keeps a runuser child out of a folder it may
        /// not read.
        /// </summary>
        private static void Run(string file, string arguments, bool asPostgres)
        {
            ProcessStartInfo start = asPostgres
                ? new ProcessStartInfo("runuser", "-u postgres -- " + file + " " + arguments)
                : new ProcessStartInfo(file, arguments);
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            start.RedirectStandardError = true;
            start.WorkingDirectory = "/tmp";
            using (Process p = Process.Start(start))
            {
                string output = p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
                p.WaitForExit();
                if (p.ExitCode != 0)
                    throw new InvalidOperationException(file + " failed: " + output);
            }
        }

        /// <summary>
        /// Nothing was started when folder is null; failures of the immediate stop or the delete
        /// are swallowed so cleanup goes as far as it can.
        /// </summary>
        public void Dispose()
        {
            if (folder == null)
                return;
            try { Run(binaries + "/pg_ctl", "-D \"" + folder + "/data\" -m immediate stop", Environment.UserName == "root"); } catch (Exception) { }
            try { Directory.Delete(folder, true); } catch (Exception) { }
        }
    }

    public class DatabaseScriptTests : IClassFixture<PlatinumDatabaseFixture>
    {
        private readonly PlatinumDatabaseFixture db;

        public DatabaseScriptTests(PlatinumDatabaseFixture fixture) { db = fixture; }

        /// <summary>
        /// Reads only the first column and turns each value into text, so an integer 24 compares as
        /// "24".
        /// </summary>
        private List<string> Column(NpgsqlConnection c, string sql)
        {
            List<string> values = new List<string>();
            using (NpgsqlCommand command = new NpgsqlCommand(sql, c))
            using (NpgsqlDataReader reader = command.ExecuteReader())
                while (reader.Read())
                    values.Add(reader.GetValue(0).ToString());
            return values;
        }

        // First start runs this script, then compares VERSION with the version the code requires
        // (24): an equal version runs no upgrade step.
        [Fact]
        public void BaseScript_BuildsTheRequiredVersion()
        {
            // An unavailable fixture makes the test pass without checking anything.
            if (!db.Available) return;
            using (NpgsqlConnection c = db.Open("platinumdata"))
                Assert.Equal(new[] { "24" }, Column(c, "SELECT * FROM VERSION"));
        }

        // The codes the pages and the sequence ID test write into SETTING, PROTOCOL and PROCEDURE
        // are the constants of PlatinumIDs: each must be a row of its lookup table, or the insert
        // breaks a foreign key ("NONE" is the selector's no-default entry, never stored).
        [Fact]
        public void PlatinumIDsCodes_AreRowsOfTheLookupTables()
        {
            if (!db.Available) return;
            var lookups = new Dictionary<Type, string>
            {
                { typeof(PlatinumIDs.PatientTypes), "SELECT idpatienttype FROM PATIENT_TYPE" },
                { typeof(PlatinumIDs.Magnifications), "SELECT idmagnification FROM MAGNIFICATION" },
                { typeof(PlatinumIDs.FocalSpots), "SELECT idfocalspot FROM FOCAL_SPOT" },
                { typeof(PlatinumIDs.FilmScreens), "SELECT idfilmscreen FROM FILM_SCREEN" },
                { typeof(PlatinumIDs.Doses), "SELECT iddose FROM DOSE" },
                { typeof(PlatinumIDs.Curves), "SELECT idcurve FROM CURVE" },
                { typeof(PlatinumIDs.ScopyModes), "SELECT idscopymode FROM SCOPY_MODE" },
                { typeof(PlatinumIDs.ScopyABS), "SELECT idscopyabs FROM SCOPY_ABS" },
                { typeof(PlatinumIDs.BodyParts), "SELECT idbodypart FROM BODY_PART" },
                { typeof(PlatinumIDs.ExposureTechniques), "SELECT idexposuretechnique FROM EXPOSURE_TECHNIQUE" },
                { typeof(PlatinumIDs.Lateralities), "SELECT idlaterality FROM LATERALITY" },
                { typeof(PlatinumIDs.PatientPositions), "SELECT idpatientposition FROM PATIENT_POSITION" },
                { typeof(PlatinumIDs.ViewPositions), "SELECT idviewposition FROM VIEW_POSITION" },
            };
            using (NpgsqlConnection c = db.Open("platinumdata"))
                foreach (var lookup in lookups)
                {
                    List<string> rows = Column(c, lookup.Value);
                    // Only public const string fields count as codes (IsLiteral excludes static
                    // readonly ones); PatientTypes.none is skipped because it is never stored.
                    foreach (FieldInfo code in lookup.Key.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.IsLiteral && f.FieldType == typeof(string)))
                        if (!(lookup.Key == typeof(PlatinumIDs.PatientTypes) && code.Name == "none"))
                            Assert.True(rows.Contains((string)code.GetValue(null)), lookup.Key.Name + "." + code.Name + " missing from " + lookup.Value);
                }
        }

        // Workstations, protocols and procedures store the table mode and the detector as text:
        // every stored value must convert to the program's mode/imager and back to the same text.
        [Fact]
        public void TableModesAndImagers_ConvertBothWays()
        {
            if (!db.Available) return;
            using (NpgsqlConnection c = db.Open("platinumdata"))
            {
                List<string> modes = Column(c, "SELECT idtablemode FROM TABLE_MODE");
                // TABLE_MODE must hold exactly seven rows, and each row must survive getMode
                // followed by getDatabaseMode unchanged.
                Assert.Equal(7, modes.Count);
                foreach (string mode in modes)
                    Assert.Equal(mode, PlatinumIDs.PlatinumModes.getDatabaseMode(PlatinumIDs.PlatinumModes.getMode(mode)));
                foreach (string imager in Column(c, "SELECT idimager FROM IMAGER"))
                    Assert.Equal(imager, PlatinumIDs.PlatinumImagers.getDatabaseImager(PlatinumIDs.PlatinumImagers.getImager(imager)));
                // the sequence ID test takes its exam context from the first IMAGER_EXAMS row
                Assert.NotEmpty(Column(c, "SELECT fk_geneid FROM IMAGER_EXAMS"));
            }
        }
    }
}
