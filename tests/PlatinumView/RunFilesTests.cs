/*
 * Copies the run-time XML files from the test output folder into the folder
 * PlatinumTools.getCurrentDirectory reports, where the code under test reads them. Visual settings
 * are then read, written and backed up through VisualSettingsConnexion, and the language file is
 * loaded through LanguageSettings. Each class runs RunFolder.prepare during its static
 * initialisation, so the files are in place before its first test.
 */
using System;
using System.IO;
using System.Xml;
using PlatinumView;
using Xunit;
using Assert = Xunit.Assert;

namespace Tests.PlatinumView
{
    // The tests run from a shadow copy of PlatinumView: its run-time files are put next to it there
    static class RunFolder
    {
        /// <summary>
        /// Copies overwrite existing files, and CreateDirectory accepts a folder that exists, so
        /// calling this from several classes is harmless.
        /// </summary>
        public static string prepare()
        {
            string dir = PlatinumTools.getCurrentDirectory();
            foreach (string file in new[] { "settings.xml", "tomosSettings.xml", "visuals.xml", "lang.xml", "emergencyWorkstations2.xml" })
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(dir, file), true);
            // filesBackup is where setParameters puts its backup copy in the test below.
            Directory.CreateDirectory(Path.Combine(dir, "filesBackup"));
            return dir;
        }
    }

    // The files App.OnStartup reads from the program's folder (PlatinumTools.getCurrentDirectory), shipped with
    // PlatinumView. SettingsConnexion holds an App field: Mono cannot load it.
    public class VisualSettingsTests
    {
        /// <summary>
        /// The static initialiser runs prepare once for this class, before any test uses dir.
        /// </summary>
        static readonly string dir = RunFolder.prepare();

        [Fact]
        public void VisualsAreWrittenBackWithACopyInFilesBackup()
        {
            // The test works on a uniquely named temp copy, so the prepared visuals.xml is left
            // unchanged; the backup keeps this file name.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + "visuals.xml");
            File.Copy(Path.Combine(dir, "visuals.xml"), path);

            VisualSettings v = VisualSettingsConnexion.getParameters(path);
            Assert.True(v.tubeAvailable.Value);
            v.tubeAvailable = false;
            // The last argument asks for the backup. The copy read from filesBackup below holds
            // the newly written false.
            new VisualSettingsConnexion().setParameters(v, path, true);

            Assert.False(VisualSettingsConnexion.getParameters(path).tubeAvailable.Value);
            // An untouched field keeps its value through the rewrite.
            Assert.True(VisualSettingsConnexion.getParameters(path).DetectorsPopup.Value);
            Assert.False(VisualSettingsConnexion.getParameters(Path.Combine(dir, "filesBackup", Path.GetFileName(path))).tubeAvailable.Value);
        }
    }

    public class LanguageTests
    {
        /// <summary>
        /// The class has no static field to start prepare, so the static constructor runs it before
        /// the first test.
        /// </summary>
        static LanguageTests()
        {
            RunFolder.prepare();
        }

        [Fact]
        public void EnglishIsLoadedWithEveryTranslation()
        {
            LanguageSettings en = new LanguageSettings("EN");
            Assert.StartsWith("Hard disk drive is nearly full", en.traductions.DiskFull);
            Assert.Contains("EN", en.getLanguages());
            Assert.Equal(en.traductions.abdomen, en.getBodyPartTranslation("ABDOMEN"));
            // An unknown body part gives an empty string rather than an exception.
            Assert.Equal("", en.getBodyPartTranslation("NOT_A_BODY_PART"));
        }

        [Fact]
        public void ALanguageTheFileLacksIsRefused()
        {
            // The constructor throws InvalidOperationException for a code the language file lacks.
            Assert.Throws<InvalidOperationException>(() => new LanguageSettings("XX"));
        }
    }
}
