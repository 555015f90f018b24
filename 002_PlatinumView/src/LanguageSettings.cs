/*
 * Loads lang.xml from the current directory, picks the language element whose id equals the
 * requested code, and deserializes it into a LangModel holding the translated strings. The
 * constructor rejects a model in which any public property is null. getLanguages lists every
 * language id found in the same file. Four lookup methods map fixed database codes for body part,
 * patient position, view position and laterality to LangModel members, returning an empty string
 * for any other code.
 */
namespace PlatinumView
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Xml;
    using System.Xml.Linq;
    using System.Xml.Serialization;

    public class LanguageSettings
    {
        #region Data Members
        public LangModel traductions;
        /// <summary>
        /// Always overwritten by the constructor, even with null, so the "EN" default is never
        /// kept.
        /// </summary>
        public string myLanguageId = "EN";
        /// <summary>
        /// Both defaults are replaced in the constructor by a path under
        /// PlatinumTools.getCurrentDirectory.
        /// </summary>
        private string myLanguageSettingsPath = "C:\\Platinum\\lang.xml";
        private string myLanguageSettingsDirectory = "C:\\Platinum";
        /// <summary>
        /// Replaced in the constructor by a document loaded from the same file; getLanguages reads
        /// only this copy.
        /// </summary>
        private XmlDocument xmlDoc = new XmlDocument();
        #endregion

        #region Construction
        public LanguageSettings(string language)
        {
            myLanguageSettingsDirectory = PlatinumTools.getCurrentDirectory();
            myLanguageSettingsPath = myLanguageSettingsDirectory + "\\lang.xml";
            myLanguageId = language;

            // The file is parsed here with LINQ to XML for deserialization, and parsed again at
            // the end into xmlDoc for getLanguages.
            var langFile = XDocument.Load(myLanguageSettingsPath);

            var serializer = new XmlSerializer(typeof(LangModel));

            // The id attribute must equal the code exactly, case included; a null language is
            // compared as an empty string.
            var myData = from xml in langFile.Descendants("language")
                         where xml.Attribute("id").Value.Equals(myLanguageId ?? "")
                         select serializer.Deserialize(xml.CreateReader()) as LangModel;

            // First throws InvalidOperationException when no language element has the requested
            // id, so an unknown code aborts construction; if several elements match, only the
            // first in document order is used.
            traductions = myData.First();

            // Every public property of LangModel is read by reflection; a null value aborts
            // construction with an exception naming that property, so a language entry missing a
            // translation cannot be loaded.
            foreach (var info in typeof(LangModel).GetProperties())
            {
                var emcType = info.GetValue(this.traductions, null);

                if (emcType == null || emcType.ToString() == null)
                    throw new Exception("A translation is missing! " + info.Name);
            }

            xmlDoc = new XmlDocument();
            xmlDoc.Load(myLanguageSettingsPath);
        }
        #endregion

        #region Public methodes

        /// <summary>
        /// Collects the id attribute of every language element; the HashSet drops repeated ids, and
        /// an element without an id adds nothing.
        /// </summary>
        public HashSet<string> getLanguages()
        {
            var langList = new HashSet<string>();
            XmlNodeList languages = xmlDoc.GetElementsByTagName("language"); 

            XmlNode oneLang;
            foreach (XmlNode language in languages)
            {
                oneLang = language;
                foreach (XmlAttribute attr in oneLang.Attributes)
                {
                    if (attr.Name.Equals("id"))
                    {
                        langList.Add(attr.InnerText);
                    }
                }
            }

            return langList;
        }

        public string getCurrentLanguage()
        {
            return myLanguageId;
        }

        /// <summary>
        /// Maps fixed upper-case database codes to translated names; any other code returns an
        /// empty string, and databaseID must not be null because Equals is called on it.
        /// </summary>
        public string getBodyPartTranslation(string databaseID)
        {
            if (databaseID.Equals("ABDOMEN"))
            {
                return traductions.abdomen;
            }
            else if (databaseID.Equals("ARMS"))
            {
                return traductions.arms;
            }
            else if (databaseID.Equals("CRANE"))
            {
                return traductions.crane;
            }
            else if (databaseID.Equals("LEGS"))
            {
                return traductions.legs;
            }
            else if (databaseID.Equals("PELVIS"))
            {
                return traductions.pelvis;
            }
            else if (databaseID.Equals("SPINE"))
            {
                return traductions.spine;
            }
            else if (databaseID.Equals("THORAX"))
            {
                return traductions.thorax;
            }
            return "";
        }

        /// <summary>
        /// Each code joins head-first or feet-first with supine, prone, or decubitus left or right;
        /// for example "HFS" returns headFirstSupine.
        /// </summary>
        public string getPatientPositionTraduction(string databaseID)
        {
            if (databaseID.Equals("FFDL"))
            {
                return traductions.feetFirstDecubitusLeft;
            }
            else if (databaseID.Equals("FFDR"))
            {
                return traductions.feetFirstdecubitusRight;
            }
            else if (databaseID.Equals("FFP"))
            {
                return traductions.feetFirstProne;
            }
            else if (databaseID.Equals("FFS"))
            {
                return traductions.feetFirstSupine;
            }
            else if (databaseID.Equals("HFDL"))
            {
                return traductions.headFirstDecubitusLeft;
            }
            else if (databaseID.Equals("HFDR"))
            {
                return traductions.headFirstDecubitusRight;
            }
            else if (databaseID.Equals("HFP"))
            {
                return traductions.headFirstProne;
            }
            else if (databaseID.Equals("HFS"))
            {
                return traductions.headFirstSupine;
            }
            return "";
        }

        public string getViewPositionTraduction(string databaseID)
        {
            if (databaseID.Equals("AP"))
            {
                return traductions.anteriorPosterior;
            }
            else if (databaseID.Equals("LL"))
            {
                return traductions.leftLateral;
            }
            else if (databaseID.Equals("LLD"))
            {
                return traductions.leftLateralDecubitus;
            }
            else if (databaseID.Equals("LLO"))
            {
                return traductions.leftLateralOblique;
            }
            else if (databaseID.Equals("PA"))
            {
                return traductions.posteriorAnterior;
            }
            else if (databaseID.Equals("RL"))
            {
                return traductions.rightlateral;
            }
            else if (databaseID.Equals("RLD"))
            {
                return traductions.rightlateralDecubitus;
            }
            else if (databaseID.Equals("RLO"))
            {
                return traductions.rightLateralOblique;
            }
            return "";
        }

        /// <summary>
        /// B, L, R and U map to both, left, right and unavailable; matching is case-sensitive, so
        /// "l" returns an empty string.
        /// </summary>
        public string getLateralityTraduction(string databaseID)
        {
            if (databaseID.Equals("B"))
            {
                return traductions.both;
            }
            else if (databaseID.Equals("L"))
            {
                return traductions.left;
            }
            else if (databaseID.Equals("R"))
            {
                return traductions.right;
            }
            else if (databaseID.Equals("U"))
            {
                return traductions.unavailable;
            }
            return "";
        }

        #endregion
    }
}
