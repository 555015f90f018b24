/*
 * Reads and writes the VisualSettings flags in an XML file, one element per flag named after its
 * field. The constructor points the default file at visuals.xml in the folder given by
 * PlatinumTools.getCurrentDirectory, and the overloads that take no path use that file. Reading is
 * static and turns every failure into a DBException. Writing loads the existing file, updates all
 * 32 flags and saves it, and if the folder is missing it creates the folder and tries again.
 * Element names match field by field in both directions.
 */
using System;
using System.IO;
using System.Xml;
using System.Windows;

namespace PlatinumView
{
    public class VisualSettingsConnexion
    {
        /// <summary>
        /// These are starting values only; the constructor replaces both with the folder given by
        /// PlatinumTools.getCurrentDirectory.
        /// </summary>
        private string mySettingsPath = "C:\\Platinum\\visuals.xml";
        private string mySettingsDirectory = "C:\\Platinum";

        /// <summary>
        /// Initialise connexion object
        /// </summary>
        public VisualSettingsConnexion()
        {
            // The folder is resolved once here, and the overloads without a path argument use it
            // for the life of this object.
            mySettingsDirectory = PlatinumTools.getCurrentDirectory();
            mySettingsPath = mySettingsDirectory + "\\visuals.xml";
        }

        /// <summary>
        /// Get connexion parameters using stored path
        /// </summary>
        /// <returns>Connexion parameters</returns>
        public VisualSettings getParameters()
        {
            // Delegates to the static overload, so errors arrive as the same DBException types.
            return getParameters(mySettingsPath);
        }

        /// <summary>
        /// Get connexion parameters using input file path
        /// </summary>
        /// <param name="path">Path to connexion settings file</param>
        /// <returns>Connexion parameters</returns>
        public static VisualSettings getParameters(string path)
        {
            // Static, so a file at another path can be read without an instance and without
            // touching the default path.
            try
            {
             
                XmlDocument myXmlDoc = new XmlDocument();

                // Load parses the whole file up front; a missing file or folder throws here and is
                // turned into a DBException by the catches below.
                myXmlDoc.Load(path);
                // Each flag is read from the element of the same name. Each lookup is by name, so
                // the read order, which differs from the field order and the write order, has no
                // effect on the result.
                return new VisualSettings
                {
                    longitudinalPanelAvailable = PlatinumTools.getXMLBoolParameter("longitudinalPanelAvailable", myXmlDoc),
                    transversalPanelAvailable = PlatinumTools.getXMLBoolParameter("transversalPanelAvailable", myXmlDoc),
                    tubeAvailable = PlatinumTools.getXMLBoolParameter("tubeAvailable", myXmlDoc),
                    focalAvailable = PlatinumTools.getXMLBoolParameter("focalAvailable", myXmlDoc),
                    sidAvailable = PlatinumTools.getXMLBoolParameter("sidAvailable", myXmlDoc),
                    lifterAvailable = PlatinumTools.getXMLBoolParameter("lifterAvailable", myXmlDoc),
                    tiltingAvailable = PlatinumTools.getXMLBoolParameter("tiltingAvailable", myXmlDoc),
                    collimatorAvailable = PlatinumTools.getXMLBoolParameter("collimatorAvailable", myXmlDoc),
                    columnAvailable = PlatinumTools.getXMLBoolParameter("columnAvailable", myXmlDoc),
                    doseAvailable = PlatinumTools.getXMLBoolParameter("doseAvailable", myXmlDoc),
                    absCurveAvailable = PlatinumTools.getXMLBoolParameter("absCurveAvailable", myXmlDoc),
                    fluoroCurveAvailable = PlatinumTools.getXMLBoolParameter("fluoroCurveAvailable", myXmlDoc),
                    absAvailable = PlatinumTools.getXMLBoolParameter("absAvailable", myXmlDoc),
                    magAvailable = PlatinumTools.getXMLBoolParameter("magAvailable", myXmlDoc),
                    PopupMAG = PlatinumTools.getXMLBoolParameter("PopupMAG", myXmlDoc),
                    filmScreensAvailable = PlatinumTools.getXMLBoolParameter("filmScreensAvailable", myXmlDoc),
                    anodeAvailable = PlatinumTools.getXMLBoolParameter("anodeAvailable", myXmlDoc),
                    housingAvailable = PlatinumTools.getXMLBoolParameter("housingAvailable", myXmlDoc),
                    tempTableModes = PlatinumTools.getXMLBoolParameter("tempTableModes", myXmlDoc),
                    lightAvailable = PlatinumTools.getXMLBoolParameter("lightAvailable", myXmlDoc),
                    verticalPosAvailable = PlatinumTools.getXMLBoolParameter("verticalPosAvailable",myXmlDoc),
                    loadingPosAvailable = PlatinumTools.getXMLBoolParameter("loadingPosAvailable",myXmlDoc),
                    gridAlarmAvailable = PlatinumTools.getXMLBoolParameter("gridAlarmAvailable",myXmlDoc),
                    gridFormatAvailable = PlatinumTools.getXMLBoolParameter("gridFormatAvailable",myXmlDoc),
                    compressionAvailable = PlatinumTools.getXMLBoolParameter("compressionAvailable",myXmlDoc),
                    BrightnessAvailable = PlatinumTools.getXMLBoolParameter("BrightnessAvailable",myXmlDoc),
                    IrisAvailable = PlatinumTools.getXMLBoolParameter("IrisAvailable",myXmlDoc),
                    FlipsAvailable = PlatinumTools.getXMLBoolParameter("FlipsAvailable",myXmlDoc),
                    nextPatientAvailable = PlatinumTools.getXMLBoolParameter("nextPatientAvailable", myXmlDoc),
                    FluoroLevelWarningAvailable = PlatinumTools.getXMLBoolParameter("FluoroLevelWarningAvailable",myXmlDoc),
                    CompressionMovementsAvailable = PlatinumTools.getXMLBoolParameter("CompressionMovementsAvailable",myXmlDoc),
                    DetectorsPopup = PlatinumTools.getXMLBoolParameter("DetectorsPopup",myXmlDoc)
                };
            }
            catch (FileNotFoundException)
            {
                // A missing file, a missing folder and any other failure each become a DBException
                // with its own message, so callers only have to catch DBException.
                throw new DBException("Visual Settings file not found in" + path);
            }
            catch (DirectoryNotFoundException)
            {
                throw new DBException("Visual Settings file not found in directory " + path);
            }
            catch (Exception)
            {
                // The cause's message is not added here, so the DBException text carries only the
                // path.
                throw new DBException("Unable to read Visual settings file in" + path);
            }
        }

        /// <summary>
        /// Set connexion parameters using stored file
        /// </summary>
        /// <param name="parameters">Connexion parameters</param>
        public void setParameters(VisualSettings parameters) { setParameters(parameters, mySettingsPath, true); }

        /// <summary>
        /// Set visual connexion parameters
        /// </summary>
        /// <param name="parameters">Connexion parameters</param>
        /// <param name="path">Path to connexion settings file</param>
        /// <param name="eraseOld">Should old configuration be erased</param>
        public void setParameters(VisualSettings parameters, string path, bool eraseOld)
        {
            // Precondition: the file must already exist. It is loaded first so that the whole
            // existing document is written back with these flags applied, and a file that cannot
            // be loaded is not created here.
            try{
          
            // A new document is built on each call and nothing is cached between calls, so changes
            // made to the file by hand in the meantime are picked up.
            XmlDocument myXmlDoc = new XmlDocument();
            
            myXmlDoc.Load(path);

            // All 32 fields are written under their own names with the same eraseOld choice, and
            // each nullable value is passed on as it is, null included.
            PlatinumTools.writeParameter<bool?>("housingAvailable", parameters.housingAvailable, myXmlDoc, eraseOld);
            PlatinumTools.writeParameter<bool?>("anodeAvailable", parameters.anodeAvailable, myXmlDoc, eraseOld);
            PlatinumTools.writeParameter<bool?>("filmScreensAvailable", parameters.filmScreensAvailable, myXmlDoc, eraseOld);
            PlatinumTools.writeParameter<bool?>("absAvailable", parameters.absAvailable, myXmlDoc, eraseOld);
            PlatinumTools.writeParameter<bool?>("absCurveAvailable", parameters.absCurveAvailable, myXmlDoc, eraseOld);
            PlatinumTools.writeParameter<bool?>("doseAvailable", parameters.doseAvailable, myXmlDoc, eraseOld);
            PlatinumTools.writeParameter<bool?>("fluoroCurveAvailable", parameters.fluoroCurveAvailable, myXmlDoc, eraseOld);
            PlatinumTools.writeParameter<bool?>("magAvailable", parameters.magAvailable, myXmlDoc, eraseOld);
            PlatinumTools.writeParameter<bool?>("PopupMAG", parameters.PopupMAG, myXmlDoc, eraseOld);
            PlatinumTools.writeParameter<bool?>("sidAvailable", parameters.sidAvailable, myXmlDoc, eraseOld);
            PlatinumTools.writeParameter<bool?>("focalAvailable", parameters.focalAvailable, myXmlDoc, eraseOld);
            PlatinumTools.writeParameter<bool?>("tiltingAvailable", parameters.tiltingAvailable, myXmlDoc, eraseOld);
            PlatinumTools.writeParameter<bool?>("lifterAvailable", parameters.lifterAvailable, myXmlDoc, eraseOld);
            PlatinumTools.writeParameter<bool?>("collimatorAvailable", parameters.collimatorAvailable, myXmlDoc, eraseOld);
            PlatinumTools.writeParameter<bool?>("columnAvailable", parameters.columnAvailable, myXmlDoc, eraseOld);
            PlatinumTools.writeParameter<bool?>("transversalPanelAvailable", parameters.transversalPanelAvailable, myXmlDoc, eraseOld);
            PlatinumTools.writeParameter<bool?>("longitudinalPanelAvailable", parameters.longitudinalPanelAvailable, myXmlDoc, eraseOld);
            PlatinumTools.writeParameter<bool?>("tubeAvailable", parameters.tubeAvailable, myXmlDoc, eraseOld);
            PlatinumTools.writeParameter<bool?>("tempTableModes", parameters.tempTableModes, myXmlDoc, eraseOld);
            PlatinumTools.writeParameter<bool?>("lightAvailable", parameters.lightAvailable, myXmlDoc, eraseOld);
            PlatinumTools.writeParameter<bool?>("loadingPosAvailable", parameters.loadingPosAvailable, myXmlDoc, eraseOld);
            PlatinumTools.writeParameter<bool?>("verticalPosAvailable", parameters.verticalPosAvailable, myXmlDoc, eraseOld);
            PlatinumTools.writeParameter<bool?>("gridFormatAvailable", parameters.gridFormatAvailable, myXmlDoc, eraseOld);
            PlatinumTools.writeParameter<bool?>("gridAlarmAvailable", parameters.gridAlarmAvailable, myXmlDoc, eraseOld);
            PlatinumTools.writeParameter<bool?>("compressionAvailable", parameters.compressionAvailable, myXmlDoc, eraseOld);
            PlatinumTools.writeParameter<bool?>("BrightnessAvailable", parameters.BrightnessAvailable, myXmlDoc, eraseOld);
            PlatinumTools.writeParameter<bool?>("IrisAvailable", parameters.IrisAvailable, myXmlDoc, eraseOld);
            PlatinumTools.writeParameter<bool?>("FlipsAvailable", parameters.FlipsAvailable, myXmlDoc, eraseOld);
            PlatinumTools.writeParameter<bool?>("nextPatientAvailable", parameters.nextPatientAvailable, myXmlDoc, eraseOld);
            PlatinumTools.writeParameter<bool?>("FluoroLevelWarningAvailable", parameters.FluoroLevelWarningAvailable, myXmlDoc, eraseOld);
            PlatinumTools.writeParameter<bool?>("CompressionMovementsAvailable", parameters.CompressionMovementsAvailable, myXmlDoc, eraseOld);
            PlatinumTools.writeParameter<bool?>("DetectorsPopup", parameters.DetectorsPopup, myXmlDoc, eraseOld);
            // The save runs only after all 32 writes succeed. If any write throws, the save is
            // skipped and the file on disk stays as it was, because every edit so far was only in
            // memory.
            PlatinumTools.saveXML(myXmlDoc, path);
            }
            catch (DirectoryNotFoundException)
            {
                // Creates the folder that path lies in and retries once.
                PlatinumTools.createDirectory(Path.GetDirectoryName(path));
                // The retry runs the whole method again, reloading the file. Any exception other
                // than DirectoryNotFoundException, in the first pass or in the retry, reaches the
                // caller.
                setParameters(parameters, path, eraseOld);
            }
        }

    }
}
