using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Xml;
using PlatinumView;
using Xunit;
using Assert = Xunit.Assert;

namespace Tests.PlatinumView
{
    // App.updateSettingsFileAfterInstall merges install_tomosSettings.xml into tomosSettings.xml before OnStartup
    // loads any settings: the merge adds the keys the file lacks, keeps the others, and reloads nothing.
    public class InstallMergeTests
    {
        static readonly string dir = RunFolder.prepare();

        [Fact]
        public void InstallAddsTheMissingTomosKeysAndKeepsTheOthers()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + "tomosSettings.xml");
            XmlDocument doc = new XmlDocument();
            doc.Load(Path.Combine(dir, "tomosSettings.xml"));
            XmlNode pitch = doc.GetElementsByTagName("volume_Z_pitch")[0];
            pitch.ParentNode.RemoveChild(pitch);
            doc.Save(path);
            TomosSettings installed = TomosConnexion.getParameters(Path.Combine(dir, "tomosSettings.xml"));
            installed.volume_Z_pitch = 0.5;
            installed.nbPixelsTrans = 2048;

            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            try
            {
                Thread.CurrentThread.CurrentCulture = new CultureInfo("fr-FR");
                new TomosConnexion().setParameters(installed, path, false);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }

            TomosSettings merged = TomosConnexion.getParameters(path);
            Assert.Equal(0.5, merged.volume_Z_pitch);
            Assert.Equal(2560u, merged.nbPixelsTrans);
            Assert.Equal(0.139, merged.resolutionMmLong);
        }

        // Saving to a file in a folder that does not exist yet (not the settings folder): the folder is made,
        // and the missing file is reported instead of the save retrying for ever.
        [Fact]
        public void SavingIntoAMissingFolderMakesItAndReportsTheMissingFile()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            TomosSettings installed = TomosConnexion.getParameters(Path.Combine(dir, "tomosSettings.xml"));

            Assert.Throws<FileNotFoundException>(() => new TomosConnexion().setParameters(installed, Path.Combine(folder, "tomosSettings.xml"), false));
            Assert.True(Directory.Exists(folder));
        }
    }
}
