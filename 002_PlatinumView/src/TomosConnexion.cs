/*
 * Loads and saves a TomosSettings record of pixel counts, resolutions, grid values, kV step and
 * volume values in an XML file. The constructor points the default file at tomosSettings.xml in
 * the folder given by PlatinumTools.getCurrentDirectory. The static getParameters reads any path
 * and turns every failure into a DBException. setParameters loads an existing file, writes each
 * value back under the same element names and saves it, creating a missing folder before trying
 * again.
 */
using System;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Windows;

namespace PlatinumView
{
    /// <summary>
    /// This class reads and writes the tomos settings xml file
    /// </summary>
    public class TomosConnexion
    {
        /// <summary>
        /// The constructor replaces both values, so these only show the expected file name.
        /// </summary>
        private string mySettingsPath = "C:\\Platinum\\tomosSettings.xml";
        private string mySettingsDirectory = "C:\\Platinum";

        /// <summary>
        /// Initialise tomos settings file location
        /// </summary>
        public TomosConnexion()
        {
            mySettingsDirectory = PlatinumTools.getCurrentDirectory();
            mySettingsPath = mySettingsDirectory + "\\tomosSettings.xml";
        }

        /// <summary>
        /// Get connexion parameters using stored path
        /// </summary>
        /// <returns>Connexion parameters</returns>
        public TomosSettings getParameters()
        {
            return getParameters(mySettingsPath);
        }

        /// <summary>
        /// Get connexion parameters using input file path
        /// </summary>
        /// <param name="path">Path to connexion settings file</param>
        /// <returns>Connexion parameters</returns>
        public static TomosSettings getParameters(string path)
        {
            try
            {
                // Handed to every reader so the file's numbers are interpreted with the invariant
                // culture, the same one setParameters writes them with.
                CultureInfo ci = CultureInfo.InvariantCulture;
                XmlDocument myXmlDoc = new XmlDocument();

                myXmlDoc.Load(path);
                // Field and element names differ for the two axes: the long axis is stored under
                // the Y keys (nbPixelsY, resolutionMmY) and the transverse axis under the X keys.
                // setParameters uses the same mapping, so a value written is read back into the
                // same field.
                return new TomosSettings
                {
                    nbPixelsLong = Convert.ToUInt32(PlatinumTools.getXMLUIntParameter("nbPixelsY",myXmlDoc,ci)),
                    nbPixelsTrans = Convert.ToUInt32(PlatinumTools.getXMLUIntParameter("nbPixelsX", myXmlDoc, ci)),
                    resolutionMmLong = Convert.ToDouble(PlatinumTools.getXMLDoubleParameter("resolutionMmY", myXmlDoc, ci)),
                    resolutionMmTrans = Convert.ToDouble(PlatinumTools.getXMLDoubleParameter("resolutionMmX", myXmlDoc, ci)),
                    zGrid = Convert.ToDouble(PlatinumTools.getXMLDoubleParameter("zGrid", myXmlDoc, ci)),
                    zPosCenterGrid = Convert.ToDouble(PlatinumTools.getXMLDoubleParameter("zPosCenterGrid", myXmlDoc, ci)),
                    kvStep = Convert.ToDouble(PlatinumTools.getXMLDoubleParameter("kvStep", myXmlDoc, ci)),
                    volume_Z_pitch = Convert.ToDouble(PlatinumTools.getXMLDoubleParameter("volume_Z_pitch", myXmlDoc, ci)),
                    volume_Z_size_mm = Convert.ToDouble(PlatinumTools.getXMLDoubleParameter("volume_Z_size_mm", myXmlDoc, ci)),
                    volume_Z_binning = Convert.ToUInt32(PlatinumTools.getXMLUIntParameter("volume_Z_binning", myXmlDoc, ci))
                };
            }
            catch (FileNotFoundException)
            {
                // A missing file, a missing folder and any other failure each become a DBException
                // with its own message, so callers only have to catch DBException.
                throw new DBException("TomosSettings file not found in " + path);
            }
            catch (DirectoryNotFoundException)
            {
                throw new DBException("TomosSettings file not found in directory " + path);
            }
            catch (Exception e)
            {
                // For any other failure, such as malformed XML, the full exception message is
                // added after the path.
                throw new DBException("Unable to read TomosSettings file " + path + " - " + PlatinumTools.getEntireExceptionMessage(e));
            }
        }

       

        /// <summary>
        /// Set tomos settings parameters
        /// </summary>
        /// <param name="parameters">Connexion parameters</param>
        /// <param name="path">Path to connexion settings file</param>
        /// <param name="eraseOld">Should old configuration be erased</param>
        public void setParameters(TomosSettings parameters, string path, bool eraseOld)
        {
            try
            {                
                // Each value is written with ToString(InvariantCulture): a resolution of 0.1
                // becomes 0.1 even where the system locale would write 0,1.
                CultureInfo ci = CultureInfo.InvariantCulture;

                XmlDocument myXmlDoc = new XmlDocument();

                // The file must already exist. The whole loaded document is saved back with these
                // ten values applied.
                myXmlDoc.Load(path);

                PlatinumTools.writeParameter<string>("nbPixelsY", parameters.nbPixelsLong.ToString(ci), myXmlDoc, eraseOld);
                PlatinumTools.writeParameter<string>("nbPixelsX", parameters.nbPixelsTrans.ToString(ci), myXmlDoc, eraseOld);
                PlatinumTools.writeParameter<string>("resolutionMmY", parameters.resolutionMmLong.ToString(ci), myXmlDoc, eraseOld);
                PlatinumTools.writeParameter<string>("resolutionMmX", parameters.resolutionMmTrans.ToString(ci), myXmlDoc, eraseOld);
                PlatinumTools.writeParameter<string>("zGrid", parameters.zGrid.ToString(ci), myXmlDoc, eraseOld);
                PlatinumTools.writeParameter<string>("zPosCenterGrid", parameters.zPosCenterGrid.ToString(ci), myXmlDoc, eraseOld);
                PlatinumTools.writeParameter<string>("kvStep", parameters.kvStep.ToString(ci), myXmlDoc, eraseOld);
                PlatinumTools.writeParameter<string>("volume_Z_pitch", parameters.volume_Z_pitch.ToString(ci), myXmlDoc, eraseOld);
                PlatinumTools.writeParameter<string>("volume_Z_size_mm", parameters.volume_Z_size_mm.ToString(ci), myXmlDoc, eraseOld);
                PlatinumTools.writeParameter<string>("volume_Z_binning", parameters.volume_Z_binning.ToString(ci), myXmlDoc, eraseOld);

                PlatinumTools.saveXML(myXmlDoc, path);
            }
            catch (DirectoryNotFoundException)
            {
                // The directory created is the folder of path, then the save is retried.
                PlatinumTools.createDirectory(Path.GetDirectoryName(path));
                // The retry is a recursive call that reloads the file. Only
                // DirectoryNotFoundException is handled, so any other exception, including a file
                // still missing in the newly created folder, reaches the caller.
                setParameters(parameters, path, eraseOld);
            }
        }


    }
}
