/*
 * Checks the emergency workstation file's round trip through PlatinumTools. The shipped file,
 * taken from the prepared run folder, holds no workstation. A pair written with
 * setEmergencyWorkstations reads back with the same gene, mode, icon, mode resource and imagers. A
 * workstation element lacking its icon makes reading throw.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml;
using PlatinumView;
using Xunit;
using Assert = Xunit.Assert;

namespace Tests.PlatinumView
{
    // emergencyWorkstations2.xml: rewritten from the database (App.reloadDatabase), read back at start
    public class EmergencyWorkstationsTests
    {
        /// <summary>
        /// Each call loads a new in-memory copy, so edits made by one test never reach another.
        /// </summary>
        static XmlDocument shipped()
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(Path.Combine(RunFolder.prepare(), "emergencyWorkstations2.xml"));
            return doc;
        }

        [Fact]
        public void WorkstationsWrittenFromTheDatabaseAreReadBack()
        {
            XmlDocument doc = shipped();
            Assert.Empty(PlatinumTools.getEmergencyWorkstations(doc));

            int mode = PlatinumIDs.PlatinumModes.Stitching;
            // The table-mode resource is written empty; the read-back check expects
            // getResource(mode), so the reader derives it from the mode.
            WorkstationsImagerPair pair = new WorkstationsImagerPair(new Workstation("stitchingIcon", new WorkstationID(7, mode), ""), new HashSet<int> { 1, 3 });
            ObservableCollection<string> none = new ObservableCollection<string>();
            // All lists but the last are empty; the last holds the one imager name, "DR", checked
            // as the first IMAGER element.
            PlatinumTools.setEmergencyWorkstations(doc, new HashSet<WorkstationsImagerPair> { pair }, none, none, none, none, none, none, none, none, none, none, none, none, none, none, new ObservableCollection<string> { "DR" });

            WorkstationsImagerPair read = PlatinumTools.getEmergencyWorkstations(doc).Single();
            Assert.Equal(7, read.workstation.myID.geneID);
            Assert.Equal(mode, read.workstation.myID.tableMode);
            Assert.Equal("stitchingIcon", read.workstation.myResourceId);
            Assert.Equal(PlatinumIDs.PlatinumModes.getResource(mode), read.workstation.tableModeResource);
            // Sorting makes the check ignore the HashSet's order.
            Assert.Equal(new[] { 1, 3 }, read.availableImagers.OrderBy(i => i));
            Assert.Equal("DR", doc.GetElementsByTagName("IMAGER")[0].InnerText);
        }

        [Fact]
        public void AWorkstationWithoutIconMakesTheFileCorrupted()
        {
            XmlDocument doc = shipped();
            doc.DocumentElement.InnerXml = "<workstation><gene>1</gene><status>0</status><imagers><imager>1</imager></imagers></workstation>";
            Exception e = Assert.ThrowsAny<Exception>(() => PlatinumTools.getEmergencyWorkstations(doc));
            // The exception type is compared by name only.
            Assert.Equal("DBException", e.GetType().Name);
        }
    }
}
