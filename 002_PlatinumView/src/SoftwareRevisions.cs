/*
 * Groups two objects, created along with the instance, and several text fields into one mutable
 * record whose public fields any caller may read or overwrite.
 */
using System;
using System.Windows;

namespace PlatinumView {
    public class SoftwareRevisions {
        public TableInformation tableInfos = new TableInformation();
        public GeneratorConfiguration geneInfos = new GeneratorConfiguration();

        /// <summary>
        /// Strings start empty, not null, so they can be read before anything sets them.
        /// </summary>
        public String joysticksFirmware = "";

        public String PlatinumViewInfos = "";
        public String databaseNeeded = "";
        public String databaseCurrent = "";
        public String motherboardManufacturer = "";
        public String userSite = "";
        public String realBackupDate = "";
        public String consoleBackupDate = "";
    }
}
