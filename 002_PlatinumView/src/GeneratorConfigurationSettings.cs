/*
 * Reads and writes an XML file that lists, for each workstation, which radiography and fluoroscopy
 * options can be selected. getParameters loads the file and matches each Workstation element's id
 * against the six workstation values from GeneratorService. For each element it builds new option
 * objects, switches on canBeSelected for every id found, and nests per-fluoro-mode ABS, curve and
 * dose settings into a GeneratorID. setParameters does the reverse: it deletes the file and writes
 * the same element tree from a GeneratorWorkstationsConfiguration, emitting only selectable
 * options. Every id or isEnabled flag is written as the element's only attribute, and the reader
 * depends on this because it always reads Attributes[0]. Both methods use the path fixed in the
 * constructor; read failures are rethrown as DBException, while a missing folder on write is
 * created and the write is retried.
 */
namespace PlatinumView
{
    using System;
    using System.Xml;

    /// <summary>
    /// Update the content of the generatorConfiguration.xml file which contains all the parameters related to the generator list
    /// </summary>
    public class GeneratorConfigurationSettings
    {
        #region DataMembers

        /// <summary>
        /// Only a default: the constructor replaces this path before any method can read it.
        /// </summary>
        private string mySettingsPath = "C:\\Platinum\\generatorConfiguration.xml";
        /// <summary>
        /// Kept apart from the file path so that setParameters can create the folder when a write
        /// fails because the folder is missing.
        /// </summary>
        private string mySettingsDirectory = "C:\\Platinum";

        #endregion

        #region Construct

        /// <summary>
        /// Constructor
        /// </summary>
        public GeneratorConfigurationSettings()
        {
            // The folder comes from PlatinumTools.getCurrentDirectory, so neither hard-coded
            // default is ever used once an instance exists.
            this.mySettingsDirectory = PlatinumTools.getCurrentDirectory();
            // Built by plain concatenation with a backslash separator; reading and writing both
            // use this one path.
            this.mySettingsPath = this.mySettingsDirectory + "\\generatorConfiguration.xml";
        }

        #endregion

        #region Public method

        /// <summary>
        /// Retrieve the list of parameters // 
        /// </summary>
        /// <returns></returns>
        public GeneratorWorkstationsConfiguration getParameters()
        {
            // Assigned only at the end of the try block; every catch rethrows, so the return after
            // the try is reached only when parsing succeeded.
            GeneratorWorkstationsConfiguration myList;
            bool isDapEnabled;

            // Any failure inside, whether in loading, parsing, attribute access or boolean
            // conversion, leaves through one of the catch blocks below as a DBException, so no
            // partly built configuration is ever returned.
            try
            {
                // open settings file
                XmlDocument xmlDoc = new XmlDocument();
                // The whole file is parsed at once; malformed XML throws an XmlException, which
                // lands in the general catch and is wrapped with the path.
                xmlDoc.Load(this.mySettingsPath);

                // Retrieve generator basic values
                GeneratorService mySERVICE = GeneratorService.Instance;
                // The base configuration from the GeneratorService singleton is used only as the
                // source of the six workstation id strings WS1 to WS6; none of its other content
                // is copied into the result.
                GeneratorWorkstationsConfiguration myGeneratorList = mySERVICE.getBaseIds();

                #region list definitions

                // catch all workstations
                XmlNodeList generators = xmlDoc.GetElementsByTagName("Workstation");

                // One workstation list is shared by all Workstation elements, so each element can
                // switch on one more workstation; at the end it becomes the list of the returned
                // configuration.
                GeneWorkstations myWSList = new GeneWorkstations();
                // setValues(false) runs before any matching, and the loop only ever sets
                // canBeSelected to true, so a workstation whose id never appears in the file keeps
                // the state that setValues(false) gave it.
                myWSList.setValues(false);

                // Collects one GeneratorID per Workstation element; the HashSet decides duplicates
                // by GeneratorID's own Equals and GetHashCode.
                var generatorsList = new System.Collections.Generic.HashSet<GeneratorID>();

                // foreach generators
                foreach (XmlNode oneGenerator in generators)
                {
                    // ************************* save list of all possible GENERATORS
                    string GeneID = oneGenerator.Attributes[0].InnerXml;

                    #region WS list mngmt

                    // The id is compared with each workstation value in turn, ordinal and
                    // case-sensitive, and only the first match is flagged. Example: an id equal to
                    // WS3.value fails WS1 and WS2, sets WS3.canBeSelected and skips the rest. An
                    // id matching none of the six flags nothing, yet its options are still parsed
                    // and its GeneratorID is still added below.
                    if (GeneID.Equals(myGeneratorList.getWorkstationsList().WS1.value))
                    {
                        myWSList.WS1.canBeSelected = true;
                    }
                    else if (GeneID.Equals(myGeneratorList.getWorkstationsList().WS2.value))
                    {
                        myWSList.WS2.canBeSelected = true;
                    }
                    else if (GeneID.Equals(myGeneratorList.getWorkstationsList().WS3.value))
                    {
                        myWSList.WS3.canBeSelected = true;
                    }
                    else if (GeneID.Equals(myGeneratorList.getWorkstationsList().WS4.value))
                    {
                        myWSList.WS4.canBeSelected = true;
                    }
                    else if (GeneID.Equals(myGeneratorList.getWorkstationsList().WS5.value))
                    {
                        myWSList.WS5.canBeSelected = true;
                    }
                    else if (GeneID.Equals(myGeneratorList.getWorkstationsList().WS6.value))
                    {
                        myWSList.WS6.canBeSelected = true;
                    }

                    #endregion

                    #region Radiography parameters

                    // All option groups are created anew for each Workstation element, so settings
                    // never carry over from one workstation to the next; a group with no matching
                    // child element keeps what setValues(false) set.
                    FocalSpots focals = new FocalSpots();
                    focals.setValues(false);

                    ExposureTechniques techniques = new ExposureTechniques();
                    techniques.setValues(false);

                    Magnifications zooms = new Magnifications();
                    zooms.setValues(false);

                    FilmScreens screens = new FilmScreens();
                    screens.setValues(false);

                    #endregion

                    #region fluoroscopie parameters

                    // This instance reaches the GeneratorID only when the workstation has no
                    // FluoroModes element; otherwise it is replaced when that element is read.
                    FluoroModes fluoRoomList = new FluoroModes();
                    fluoRoomList.setValues(false);

                    #endregion

                    // foreach generator options
                    XmlNodeList oneGeneratorNodes = oneGenerator.ChildNodes;

                    #region fluoro list mngmt

                    // New for each workstation, so fluoro modes read for one workstation are never
                    // attached to another.
                    var fluoModeList = new System.Collections.Generic.HashSet<FluoroModesID>();

                    #endregion

                    // Each direct child of a Workstation element is one option group; its own
                    // children are the individual options.
                    foreach (XmlNode oneGeneratorNode in oneGeneratorNodes)
                    {
                        #region save fluoro-room parameters

                        // ************************* save List of Fluo Rooms for the current generator

                        // ************************ save list of all the possible modes for the current fluo room
                        XmlNodeList oneGeneratorOptionsNodes = oneGeneratorNode.ChildNodes;

                        #region Radiography parameters

                        #region focal spots

                        // Groups are chosen by exact, case-sensitive element name, so a child with
                        // any other name falls through every branch and is ignored.
                        if (oneGeneratorNode.Name.Equals("FocalSpots"))
                        {
                            // FocalSpots has no isEnabled attribute, so all of its children are
                            // always read.
                            foreach (XmlNode generatorTechnique in oneGeneratorOptionsNodes)
                            {
                                // Attributes[0] is positional, so the id must be the first
                                // attribute. An element with no attributes throws, and a
                                // non-element child such as an XML comment has a null Attributes
                                // collection; either way the exception ends in the general catch.
                                string focal = generatorTechnique.Attributes[0].InnerXml;

                                // Ids are compared with the value strings of the newly created
                                // FocalSpots object; an unknown id flags nothing and is dropped
                                // without an error.
                                if (focal.Equals(focals.large.value))
                                {
                                    focals.large.canBeSelected = true;
                                }
                                else if (focal.Equals(focals.micro.value))
                                {
                                    focals.micro.canBeSelected = true;
                                }
                                else if (focal.Equals(focals.small.value))
                                {
                                    focals.small.canBeSelected = true;
                                }
                            }
                        }
                            
                        #endregion

                        #region Technique

                        else if (oneGeneratorNode.Name.Equals("ExposureTechniques"))
                        {
                            // Follows the focal spot pattern: there is no enable flag, every child
                            // is read, and the first match among mAs, mAmS, AECmA and AECAuto
                            // wins.
                            foreach (XmlNode generatorTechnique in oneGeneratorOptionsNodes)
                            {
                                string technique = generatorTechnique.Attributes[0].InnerXml;

                                if (technique.Equals(techniques.mAs.value))
                                {
                                    techniques.mAs.canBeSelected = true;
                                }
                                else if (technique.Equals(techniques.mAmS.value))
                                {
                                    techniques.mAmS.canBeSelected = true;
                                }
                                else if (technique.Equals(techniques.AECmA.value))
                                {
                                    techniques.AECmA.canBeSelected = true;
                                }
                                else if (technique.Equals(techniques.AECAuto.value))
                                {
                                    techniques.AECAuto.canBeSelected = true;
                                }
                            }
                        }

                        #endregion

                        #region zooms

                        else if (oneGeneratorNode.Name.Equals("Magnifications"))
                        {
                            // Here the first attribute is the group's isEnabled flag, not an id;
                            // setParameters writes it as the only attribute of Magnifications.
                            string zoomIsActive = oneGeneratorNode.Attributes[0].InnerXml;
                            // Convert.ToBoolean accepts "True" or "False" in any letter case; any
                            // other text throws FormatException, which the general catch wraps as
                            // a DBException.
                            zooms.isEnabled = Convert.ToBoolean(zoomIsActive);

                            // When the flag is false the children are not read at all, so every
                            // size keeps its initial state even if the file lists sizes.
                            if (zooms.isEnabled)
                            {
                                foreach (XmlNode zoomNode in oneGeneratorOptionsNodes)
                                {
                                    string zoomSize = zoomNode.Attributes[0].InnerXml;

                                    if (zoomSize.Equals(zooms.smallSize.value))
                                        zooms.smallSize.canBeSelected = true;

                                    else if (zoomSize.Equals(zooms.mediumSize.value))
                                        zooms.mediumSize.canBeSelected = true;

                                    else if (zoomSize.Equals(zooms.bigSize.value))
                                        zooms.bigSize.canBeSelected = true;

                                    else if (zoomSize.Equals(zooms.entireSize.value))
                                        zooms.entireSize.canBeSelected = true;
                                }
                            }
                        }

                        #endregion

                        #region screens

                        else if (oneGeneratorNode.Name.Equals("FilmScreens"))
                        {
                            // Same layout as Magnifications: isEnabled sits in the first
                            // attribute, and screen ids are read only when it is true.
                            string filmIsActive = oneGeneratorNode.Attributes[0].InnerXml;
                            screens.isEnabled = Convert.ToBoolean(filmIsActive);

                            if (screens.isEnabled)
                            {
                                foreach (XmlNode filmScreenNode in oneGeneratorOptionsNodes)
                                {
                                    string screen = filmScreenNode.Attributes[0].InnerXml;

                                    // FS1, FS2 and FS3 are the only screens matched; any other id
                                    // is ignored.
                                    if (screen.Equals(screens.FS1.value))
                                        screens.FS1.canBeSelected = true;

                                    else if (screen.Equals(screens.FS2.value))
                                        screens.FS2.canBeSelected = true;

                                    else if (screen.Equals(screens.FS3.value))
                                        screens.FS3.canBeSelected = true;
                                }
                            }
                        }

                        #endregion

                        #endregion

                        #region Fluoro parameters

                        else if (oneGeneratorNode.Name.Equals("FluoroModes"))
                        {
                            #region Initiation of fluoro parameters

                            // The group is rebuilt on entering FluoroModes, so its enable flag and
                            // mode flags come only from this element.
                            fluoRoomList = new FluoroModes();
                            fluoRoomList.setValues(false);

                            // When this flag is false no FluoroMode child is read and no mode is
                            // added, so the GeneratorID gets no fluoro mode records from this
                            // element.
                            string isFluoroDefined = oneGeneratorNode.Attributes[0].InnerXml;
                            fluoRoomList.isEnabled = System.Convert.ToBoolean(isFluoroDefined);

                            #endregion

                            if (fluoRoomList.isEnabled)
                            {
                                // Each child is one fluoro mode: its first attribute is the mode
                                // id, and its children hold that mode's ABS, curve and dose
                                // settings.
                                XmlNodeList oneFluoro = oneGeneratorNode.ChildNodes;

                                foreach (XmlNode oneFluoroNode in oneFluoro)
                                {
                                    #region definition of fluoro list

                                    // The raw id string is kept and later becomes the
                                    // FluoroModesID id, even when it matches none of the five
                                    // known modes.
                                    var aFluoroMode = oneFluoroNode.Attributes[0].InnerXml;

                                    // A matching id marks that mode selectable in the group-level
                                    // list, and the code below also builds a detail record for it,
                                    // so the group flags reflect which FluoroMode elements are
                                    // present.
                                    if (aFluoroMode.Equals(fluoRoomList.pulsed.value))
                                    {
                                        fluoRoomList.pulsed.canBeSelected = true;
                                    }
                                    else if (aFluoroMode.Equals(fluoRoomList.HLPulsed.value))
                                    {
                                        fluoRoomList.HLPulsed.canBeSelected = true;
                                    }
                                    else if (aFluoroMode.Equals(fluoRoomList.HLContinuous.value))
                                    {
                                        fluoRoomList.HLContinuous.canBeSelected = true;
                                    }
                                    else if (aFluoroMode.Equals(fluoRoomList.disabled.value))
                                    {
                                        fluoRoomList.disabled.canBeSelected = true;
                                    }
                                    else if (aFluoroMode.Equals(fluoRoomList.continuous.value))
                                    {
                                        fluoRoomList.continuous.canBeSelected = true;
                                    }

                                    #endregion

                                    #region foreach fluo mode of the current fluo generator

                                    // Four detail groups are created per fluoro mode, so each
                                    // FluoroModesID gets its own instances; a detail element
                                    // missing from the file leaves its group as setValues(false)
                                    // set it.
                                    var ABSmode = new FluoroABS();
                                    ABSmode.setValues(false);

                                    var ABSCurveMode = new FluoroCurve();
                                    ABSCurveMode.setValues(false);

                                    var fluoToRadCurveMode = new FluoroCurve();
                                    fluoToRadCurveMode.setValues(false);

                                    var fluoDoseMode = new FluoroCurve();
                                    fluoDoseMode.setValues(false);

                                    XmlNodeList fluoModeNodes = oneFluoroNode.ChildNodes;

                                    // Detail elements are matched by exact name. Each carries
                                    // isEnabled as its first attribute and, only when that is
                                    // true, children whose first attribute is an option id.
                                    foreach (XmlNode fluoModeNode in fluoModeNodes)
                                    {
                                        if (fluoModeNode.Name.Equals("ABSModes"))
                                        { 
                                            string isABSModes = fluoModeNode.Attributes[0].InnerXml;
                                            ABSmode.isEnabled = Convert.ToBoolean(isABSModes);

                                            if (ABSmode.isEnabled)
                                            {
                                                XmlNodeList ABSNodes = fluoModeNode.ChildNodes;

                                                foreach (XmlNode ABSNode in ABSNodes)
                                                {
                                                    string absMode = ABSNode.Attributes[0].InnerXml;

                                                    // ABS options matched are kvMa, kv and inactive; any
                                                    // other id is dropped.
                                                    if (absMode.Equals(ABSmode.kvMa.value))
                                                        ABSmode.kvMa.canBeSelected = true;

                                                    else if (absMode.Equals(ABSmode.kv.value))
                                                        ABSmode.kv.canBeSelected = true;

                                                    else if (absMode.Equals(ABSmode.inactive.value))
                                                        ABSmode.inactive.canBeSelected = true;
                                                }
                                            }
                                        }
                                        else if(fluoModeNode.Name.Equals("ABSCurves"))
                                        { 
                                            string isABSCurve = fluoModeNode.Attributes[0].InnerXml;
                                            ABSCurveMode.isEnabled = Convert.ToBoolean(isABSCurve);

                                            if (ABSCurveMode.isEnabled)
                                            {
                                                XmlNodeList ABSCurveNodes = fluoModeNode.ChildNodes;

                                                foreach (XmlNode ABSCurveNode in ABSCurveNodes)
                                                {
                                                    string curveMode = ABSCurveNode.Attributes[0].InnerXml;

                                                    // ABS curve ids are matched against disabled, one,
                                                    // two and three, in that order.
                                                    if (curveMode.Equals(ABSCurveMode.disabled.value))
                                                        ABSCurveMode.disabled.canBeSelected = true;

                                                    else if (curveMode.Equals(ABSCurveMode.one.value))
                                                        ABSCurveMode.one.canBeSelected = true;

                                                    else if (curveMode.Equals(ABSCurveMode.two.value))
                                                        ABSCurveMode.two.canBeSelected = true;

                                                    else if (curveMode.Equals(ABSCurveMode.three.value))
                                                        ABSCurveMode.three.canBeSelected = true;
                                                }
                                            }
                                        }
                                        else if (fluoModeNode.Name.Equals("fluoroToRadCurves"))
                                        { 
                                            string isFToRadCurve = fluoModeNode.Attributes[0].InnerXml;
                                            fluoToRadCurveMode.isEnabled = Convert.ToBoolean(isFToRadCurve);

                                            if (fluoToRadCurveMode.isEnabled)
                                            {
                                                XmlNodeList fluoToRadCurveNodes = fluoModeNode.ChildNodes;

                                                foreach (XmlNode fluoToRadCurveNode in fluoToRadCurveNodes)
                                                {
                                                    string fluoToRadMode = fluoToRadCurveNode.Attributes[0].InnerXml;

                                                    // Same four curve ids as the ABS curves, held in a
                                                    // separate FluoroCurve instance.
                                                    if (fluoToRadMode.Equals(fluoToRadCurveMode.disabled.value))
                                                        fluoToRadCurveMode.disabled.canBeSelected = true;

                                                    else if (fluoToRadMode.Equals(fluoToRadCurveMode.one.value))
                                                        fluoToRadCurveMode.one.canBeSelected = true;

                                                    else if (fluoToRadMode.Equals(fluoToRadCurveMode.two.value))
                                                        fluoToRadCurveMode.two.canBeSelected = true;

                                                    else if (fluoToRadMode.Equals(fluoToRadCurveMode.three.value))
                                                        fluoToRadCurveMode.three.canBeSelected = true;
                                                }
                                            }
                                        }
                                        else if (fluoModeNode.Name.Equals("fluoroDoseLevels"))
                                        { 
                                            string isFluoroDose = fluoModeNode.Attributes[0].InnerXml;
                                            fluoDoseMode.isEnabled = Convert.ToBoolean(isFluoroDose);

                                            if (fluoDoseMode.isEnabled)
                                            {
                                                XmlNodeList fluoDoseLevelNodes = fluoModeNode.ChildNodes;

                                                foreach (XmlNode fluoDoseLevelNode in fluoDoseLevelNodes)
                                                {
                                                    string fluoDoseLevel = fluoDoseLevelNode.Attributes[0].InnerXml;

                                                    // Dose levels match only disabled, one and two, the
                                                    // same three that setParameters writes for
                                                    // fluoroDoseLevels.
                                                    if (fluoDoseLevel.Equals(fluoDoseMode.disabled.value))
                                                        fluoDoseMode.disabled.canBeSelected = true;

                                                    else if (fluoDoseLevel.Equals(fluoDoseMode.one.value))
                                                        fluoDoseMode.one.canBeSelected = true;

                                                    else if (fluoDoseLevel.Equals(fluoDoseMode.two.value))
                                                        fluoDoseMode.two.canBeSelected = true;
                                                }
                                            }
                                        }
                                    }
                                
                                    // The record is identified by the raw mode id string and holds
                                    // the four detail groups built above.
                                    var wholeFluo = new FluoroModesID(ABSmode, ABSCurveMode, fluoToRadCurveMode, fluoDoseMode, aFluoroMode);
                                    // The HashSet uses FluoroModesID's own Equals and GetHashCode
                                    // to decide whether a repeated mode is a duplicate.
                                    fluoModeList.Add(wholeFluo);
                                }

                                #endregion
                            }
                        }

                        #endregion

                        #endregion
                    }

                    // added to generator details list 
                    var done = new GeneratorID(focals, techniques, zooms, screens, fluoRoomList, GeneID);

                    // Modes are attached after the GeneratorID is built, and every record
                    // collected for this workstation is copied in.
                    foreach (var mode in fluoModeList)
                        done.Add(mode);

                    generatorsList.Add(done);
                }

                //generator config
                GeneratorWorkstationsConfiguration genConfig = new GeneratorWorkstationsConfiguration(myWSList);

                // isDAPEnabled is read through PlatinumTools.getXMLBoolParameter and converted
                // with Convert.ToBoolean; setParameters writes it as "True" or "False".
                isDapEnabled = Convert.ToBoolean(PlatinumTools.getXMLBoolParameter("isDAPEnabled", xmlDoc));
                genConfig.isDAPEnabled = isDapEnabled;

                // added to parameters
                foreach (var gen in generatorsList)
                    genConfig.Add(gen);

                myList = genConfig;
                #endregion
            }
            catch (System.IO.FileNotFoundException)
            {
                // A missing file is reported with the full path, so the caller can see which
                // location was searched.
                throw new DBException("Generator configuration settings file not found in " + this.mySettingsPath);
            }
            catch (System.IO.DirectoryNotFoundException)
            {
                // Reached when the settings folder itself is absent; reading never creates the
                // folder, unlike setParameters.
                throw new DBException("Generator configuration settings file not found in directory " + this.mySettingsPath);
            }
            catch (Exception e)
            {
                // Every other failure, including XML syntax errors, bad boolean text and missing
                // attributes, is wrapped with the path and the text built by
                // PlatinumTools.getEntireExceptionMessage.
                throw new DBException("Unable to read generator configuration settings file " + this.mySettingsPath + " - " + PlatinumTools.getEntireExceptionMessage(e));
            }
            // Reached only after the try block completes, so myList is always the fully built
            // configuration here.
            return myList;
        }

        /// <summary>
        /// Update the XML generator config file with values in param
        /// </summary>
        public void setParameters(GeneratorWorkstationsConfiguration parameters)
        {
            // A null argument leaves the existing file untouched and returns without an error.
            if (parameters != null)
            {
                try
                {
                    // The old file is removed before the new one is opened, so from this point its
                    // earlier content no longer exists on disk.
                    PlatinumTools.deleteFile(this.mySettingsPath);

                    // XmlTextWriter creates the file in UTF-8. The using block closes it, which
                    // flushes the written elements, and this also happens when an exception leaves
                    // the block.
                    using (XmlTextWriter ipWriter = new XmlTextWriter(this.mySettingsPath, System.Text.Encoding.UTF8))
                    {
                        // general settings
                        ipWriter.Formatting = Formatting.Indented;
                        // Writes the XML declaration; WriteEndDocument at the end closes any
                        // elements still open.
                        ipWriter.WriteStartDocument();
                        // getParameters finds Workstation elements by tag name wherever they sit,
                        // so the root name itself is not checked on reading.
                        ipWriter.WriteStartElement("generatorConfiguration");

                        // dap manager enabled
                        ipWriter.WriteStartElement("isDAPEnabled");
                        // Concatenating with an empty string turns the bool into "True" or
                        // "False", which Convert.ToBoolean reads back.
                        ipWriter.WriteString("" + parameters.isDAPEnabled);
                        ipWriter.WriteEndElement();

                        // Enumerating the configuration yields one GeneratorID per workstation.
                        // Each becomes a Workstation element with its id as the only attribute,
                        // which the reader takes as Attributes[0].
                        foreach (GeneratorID oneGenerator in parameters)
                        {
                            ipWriter.WriteStartElement("Workstation");
                            ipWriter.WriteAttributeString("id", oneGenerator.myWSid);

                            #region radiography values writing

                            #region Focal spots

                            // Focal spots have no isEnabled attribute; only the selectable spots
                            // are written, so an unselectable spot is simply absent and reads back
                            // as not selectable.
                            ipWriter.WriteStartElement("FocalSpots");

                            // les different focal spots (grand, petit, microfocus)
                            if (oneGenerator.myFocalSpots.large.canBeSelected)
                            {
                                ipWriter.WriteStartElement("FocalSpot");
                                // A null value is replaced by an empty string, so the element
                                // still carries the id attribute that the reader expects at the
                                // first position.
                                ipWriter.WriteAttributeString("id", (oneGenerator.myFocalSpots.large.value != null) ? oneGenerator.myFocalSpots.large.value : "");
                                ipWriter.WriteEndElement();
                            }

                            if (oneGenerator.myFocalSpots.micro.canBeSelected)
                            {
                                ipWriter.WriteStartElement("FocalSpot");
                                ipWriter.WriteAttributeString("id", (oneGenerator.myFocalSpots.micro.value != null) ? oneGenerator.myFocalSpots.micro.value : "");
                                ipWriter.WriteEndElement();
                            }

                            if (oneGenerator.myFocalSpots.small.canBeSelected)
                            {
                                ipWriter.WriteStartElement("FocalSpot");
                                ipWriter.WriteAttributeString("id", (oneGenerator.myFocalSpots.small.value != null) ? oneGenerator.myFocalSpots.small.value : "");
                                ipWriter.WriteEndElement();
                            }
                            // ajout des focals spots
                            ipWriter.WriteEndElement(); // fermeture FocalSpots

                            #endregion

                            #region exposure techniques

                            // Techniques are written in the order AECAuto, AECmA, mAmS, mAs; the
                            // reader matches by value, so their order in the file does not matter.
                            ipWriter.WriteStartElement("ExposureTechniques");

                            // ecriture des techniques disponibles en radiographie (mAs, mAms, AEC)
                            if (oneGenerator.myExposureTechniques.AECAuto.canBeSelected)
                            {
                                ipWriter.WriteStartElement("ExposureTechnique");
                                ipWriter.WriteAttributeString("id", (oneGenerator.myExposureTechniques.AECAuto.value != null) ? oneGenerator.myExposureTechniques.AECAuto.value : "");
                                ipWriter.WriteEndElement();
                            }

                            if (oneGenerator.myExposureTechniques.AECmA.canBeSelected)
                            {
                                ipWriter.WriteStartElement("ExposureTechnique");
                                ipWriter.WriteAttributeString("id", (oneGenerator.myExposureTechniques.AECmA.value != null) ? oneGenerator.myExposureTechniques.AECmA.value : "");
                                ipWriter.WriteEndElement();
                            }

                            if (oneGenerator.myExposureTechniques.mAmS.canBeSelected)
                            {
                                ipWriter.WriteStartElement("ExposureTechnique");
                                ipWriter.WriteAttributeString("id", (oneGenerator.myExposureTechniques.mAmS.value != null) ? oneGenerator.myExposureTechniques.mAmS.value : "");
                                ipWriter.WriteEndElement();
                            }

                            if (oneGenerator.myExposureTechniques.mAs.canBeSelected)
                            {
                                ipWriter.WriteStartElement("ExposureTechnique");
                                ipWriter.WriteAttributeString("id", (oneGenerator.myExposureTechniques.mAs.value != null) ? oneGenerator.myExposureTechniques.mAs.value : "");
                                ipWriter.WriteEndElement();
                            }

                            //  ajout des techniques
                            ipWriter.WriteEndElement(); // fermeture ExposureTechnique
                            #endregion

                            #region magnification

                            ipWriter.WriteStartElement("Magnifications");
                            // isEnabled is written before any child and is the element's only
                            // attribute, which matches the Attributes[0] read in getParameters.
                            ipWriter.WriteAttributeString("isEnabled", "" + oneGenerator.myMag.isEnabled);

                            // ecriture des grandeurs de zoom ( grande, petite, moyenne, entier)
                            if (oneGenerator.myMag.isEnabled)
                            {
                                // Sizes are written only when the group is enabled, so the
                                // selectable flags of a disabled group are not saved; a later read
                                // leaves them as setValues(false) sets them.
                                if (oneGenerator.myMag.bigSize.canBeSelected)
                                {
                                    ipWriter.WriteStartElement("Magnification");
                                    ipWriter.WriteAttributeString("id", (oneGenerator.myMag.bigSize.value != null) ? oneGenerator.myMag.bigSize.value : "");
                                    ipWriter.WriteEndElement();
                                }

                                if (oneGenerator.myMag.entireSize.canBeSelected)
                                {
                                    ipWriter.WriteStartElement("Magnification");
                                    ipWriter.WriteAttributeString("id", (oneGenerator.myMag.entireSize.value != null) ? oneGenerator.myMag.entireSize.value : "");
                                    ipWriter.WriteEndElement();
                                }

                                if (oneGenerator.myMag.mediumSize.canBeSelected)
                                {
                                    ipWriter.WriteStartElement("Magnification");
                                    ipWriter.WriteAttributeString("id", (oneGenerator.myMag.mediumSize.value != null) ? oneGenerator.myMag.mediumSize.value : "");
                                    ipWriter.WriteEndElement();
                                }

                                if (oneGenerator.myMag.smallSize.canBeSelected)
                                {
                                    ipWriter.WriteStartElement("Magnification");
                                    ipWriter.WriteAttributeString("id", (oneGenerator.myMag.smallSize.value != null) ? oneGenerator.myMag.smallSize.value : "");
                                    ipWriter.WriteEndElement();
                                }
                            }

                            // fin des grandeurs de zoom.
                            ipWriter.WriteEndElement(); // fermeture Magnifications
                            #endregion

                            #region film screens

                            ipWriter.WriteStartElement("FilmScreens");
                            // Same as Magnifications: the flag attribute is always written, and
                            // the screens only when it is true.
                            ipWriter.WriteAttributeString("isEnabled", "" + oneGenerator.myFS.isEnabled);

                            // ecriture des films screen (rapides, lent, non requis)
                            if (oneGenerator.myFS.isEnabled)
                            {
                                if (oneGenerator.myFS.FS1.canBeSelected)
                                {
                                    ipWriter.WriteStartElement("FilmScreen");
                                    ipWriter.WriteAttributeString("id", (oneGenerator.myFS.FS1.value != null) ? oneGenerator.myFS.FS1.value : "");
                                    ipWriter.WriteEndElement();
                                }

                                if (oneGenerator.myFS.FS2.canBeSelected)
                                {
                                    ipWriter.WriteStartElement("FilmScreen");
                                    ipWriter.WriteAttributeString("id", (oneGenerator.myFS.FS2.value != null) ? oneGenerator.myFS.FS2.value : "");
                                    ipWriter.WriteEndElement();
                                }

                                if (oneGenerator.myFS.FS3.canBeSelected)
                                {
                                    ipWriter.WriteStartElement("FilmScreen");
                                    ipWriter.WriteAttributeString("id", (oneGenerator.myFS.FS3.value != null) ? oneGenerator.myFS.FS3.value : "");
                                    ipWriter.WriteEndElement();
                                }
                            }


	                        // fin des films screens
                            ipWriter.WriteEndElement(); // fermeture FilmScreens
                            #endregion
                        
                            #endregion

                            #region fluo values writing

                            #region fluo  
                            
                            // les parametres fluoroscopiques de la salle actuelle
                            ipWriter.WriteStartElement("FluoroModes");
                            // The group flag is written, but the per-mode canBeSelected flags of
                            // myFluoroModes are not; getParameters rebuilds them from the ids of
                            // the FluoroMode elements written below.
                            ipWriter.WriteAttributeString("isEnabled", "" + oneGenerator.myFluoroModes.isEnabled);

                            if (oneGenerator.myFluoroModes.isEnabled)
                            {
                                // foreach fluro mode in current generator
                                foreach (var fluoroMode in oneGenerator)
                                {
                                    // One FluoroMode element is written per record in the
                                    // GeneratorID's own collection; its id is the only attribute,
                                    // and its four detail elements follow, which the reader
                                    // matches by name rather than by position.
                                    ipWriter.WriteStartElement("FluoroMode");
                                    ipWriter.WriteAttributeString("id", (fluoroMode.myFMid != null) ? fluoroMode.myFMid : "");

                                    ipWriter.WriteStartElement("ABSModes");
                                    // Each detail element is written with its isEnabled flag even
                                    // when disabled, so the reader always finds the flag in the
                                    // first attribute.
                                    ipWriter.WriteAttributeString("isEnabled", "" + fluoroMode.myFluoroABS.isEnabled);

                                    #region ABS modes

                                    // Options are written only for an enabled ABS group, in the
                                    // order inactive, kv, kvMa.
                                    if (fluoroMode.myFluoroABS.isEnabled)
                                    {
                                        // parametres specifiques du mode ABS de ce generateur
                                        if (fluoroMode.myFluoroABS.inactive.canBeSelected)
                                        {
                                            ipWriter.WriteStartElement("ABSMode");
                                            ipWriter.WriteAttributeString("id", (fluoroMode.myFluoroABS.inactive.value != null) ? fluoroMode.myFluoroABS.inactive.value : "");
                                            ipWriter.WriteEndElement();
                                        }

                                        if (fluoroMode.myFluoroABS.kv.canBeSelected)
                                        {
                                            ipWriter.WriteStartElement("ABSMode");
                                            ipWriter.WriteAttributeString("id", (fluoroMode.myFluoroABS.kv.value != null) ? fluoroMode.myFluoroABS.kv.value : "");
                                            ipWriter.WriteEndElement();
                                        }

                                        if (fluoroMode.myFluoroABS.kvMa.canBeSelected)
                                        {
                                            ipWriter.WriteStartElement("ABSMode");
                                            ipWriter.WriteAttributeString("id", (fluoroMode.myFluoroABS.kvMa.value != null) ? fluoroMode.myFluoroABS.kvMa.value : "");
                                            ipWriter.WriteEndElement();
                                        }
                                    }
                                    #endregion

                                    // Closes ABSModes; each start element in this loop needs its
                                    // matching end, or the elements that follow would be nested
                                    // under the wrong parent.
                                    ipWriter.WriteEndElement();

                                    #region ABS Curves

                                    ipWriter.WriteStartElement("ABSCurves");
                                    ipWriter.WriteAttributeString("isEnabled", "" + fluoroMode.myFluoroABSCurve.isEnabled);

                                    if (fluoroMode.myFluoroABSCurve.isEnabled)
                                    {
                                        // parametres specifiques du mode ABSCurve de ce generateur 
                                        if (fluoroMode.myFluoroABSCurve.disabled.canBeSelected)
                                        {
                                            ipWriter.WriteStartElement("ABSCurve");
                                            ipWriter.WriteAttributeString("id", (fluoroMode.myFluoroABSCurve.disabled.value != null) ? fluoroMode.myFluoroABSCurve.disabled.value : "");
                                            ipWriter.WriteEndElement();
                                        }

                                        if (fluoroMode.myFluoroABSCurve.one.canBeSelected)
                                        {
                                            ipWriter.WriteStartElement("ABSCurve");
                                            ipWriter.WriteAttributeString("id", (fluoroMode.myFluoroABSCurve.one.value != null) ? fluoroMode.myFluoroABSCurve.one.value : "");
                                            ipWriter.WriteEndElement();
                                        }

                                        if (fluoroMode.myFluoroABSCurve.two.canBeSelected)
                                        {
                                            ipWriter.WriteStartElement("ABSCurve");
                                            ipWriter.WriteAttributeString("id", (fluoroMode.myFluoroABSCurve.two.value != null) ? fluoroMode.myFluoroABSCurve.two.value : "");
                                            ipWriter.WriteEndElement();
                                        }

                                        if (fluoroMode.myFluoroABSCurve.three.canBeSelected)
                                        {
                                            ipWriter.WriteStartElement("ABSCurve");
                                            ipWriter.WriteAttributeString("id", (fluoroMode.myFluoroABSCurve.three.value != null) ? fluoroMode.myFluoroABSCurve.three.value : "");
                                            ipWriter.WriteEndElement();
                                        }
                                    }

                                    ipWriter.WriteEndElement();

                                    #endregion

                                    #region fluo To Rad Curve

                                    ipWriter.WriteStartElement("fluoroToRadCurves");
                                    ipWriter.WriteAttributeString("isEnabled", "" + fluoroMode.myFluoroToRadCurve.isEnabled);

                                    if (fluoroMode.myFluoroToRadCurve.isEnabled)
                                    {
                                        // parametres specifiques du mode fluoToRadCurves de ce generateur 
                                        if (fluoroMode.myFluoroToRadCurve.disabled.canBeSelected)
                                        {
                                            ipWriter.WriteStartElement("fluoroToRadCurve");
                                            ipWriter.WriteAttributeString("id", (fluoroMode.myFluoroToRadCurve.disabled.value != null) ? fluoroMode.myFluoroToRadCurve.disabled.value : "");
                                            ipWriter.WriteEndElement();
                                        }

                                        if (fluoroMode.myFluoroToRadCurve.one.canBeSelected)
                                        {
                                            ipWriter.WriteStartElement("fluoroToRadCurve");
                                            ipWriter.WriteAttributeString("id", (fluoroMode.myFluoroToRadCurve.one.value != null) ? fluoroMode.myFluoroToRadCurve.one.value : "");
                                            ipWriter.WriteEndElement();
                                        }

                                        if (fluoroMode.myFluoroToRadCurve.two.canBeSelected)
                                        {
                                            ipWriter.WriteStartElement("fluoroToRadCurve");
                                            ipWriter.WriteAttributeString("id", (fluoroMode.myFluoroToRadCurve.two.value != null) ? fluoroMode.myFluoroToRadCurve.two.value : "");
                                            ipWriter.WriteEndElement();
                                        }

                                        if (fluoroMode.myFluoroToRadCurve.three.canBeSelected)
                                        {
                                            ipWriter.WriteStartElement("fluoroToRadCurve");
                                            ipWriter.WriteAttributeString("id", (fluoroMode.myFluoroToRadCurve.three.value != null) ? fluoroMode.myFluoroToRadCurve.three.value : "");
                                            ipWriter.WriteEndElement();
                                        }
                                    }

                                    ipWriter.WriteEndElement();

                                    #endregion

                                    #region fluo Dose levels

                                    ipWriter.WriteStartElement("fluoroDoseLevels");
                                    ipWriter.WriteAttributeString("isEnabled", "" + fluoroMode.myFluoroDose.isEnabled);

                                    // Only disabled, one and two are written for dose levels,
                                    // which matches what getParameters accepts.
                                    if (fluoroMode.myFluoroDose.isEnabled)
                                    {
                                        // parametres specifiques du mode fluoDose de ce generateur 
                                        if (fluoroMode.myFluoroDose.disabled.canBeSelected)
                                        {
                                            ipWriter.WriteStartElement("fluoroDoseLevel");
                                            ipWriter.WriteAttributeString("id", (fluoroMode.myFluoroDose.disabled.value != null) ? fluoroMode.myFluoroDose.disabled.value : "");
                                            ipWriter.WriteEndElement();
                                        }

                                        if (fluoroMode.myFluoroDose.one.canBeSelected)
                                        {
                                            ipWriter.WriteStartElement("fluoroDoseLevel");
                                            ipWriter.WriteAttributeString("id", (fluoroMode.myFluoroDose.one.value != null) ? fluoroMode.myFluoroDose.one.value : "");
                                            ipWriter.WriteEndElement();
                                        }

                                        if (fluoroMode.myFluoroDose.two.canBeSelected)
                                        {
                                            ipWriter.WriteStartElement("fluoroDoseLevel");
                                            ipWriter.WriteAttributeString("id", (fluoroMode.myFluoroDose.two.value != null) ? fluoroMode.myFluoroDose.two.value : "");
                                            ipWriter.WriteEndElement();
                                        }
                                    }

                                    ipWriter.WriteEndElement();

                                    #endregion

                                    // Closes the FluoroMode element opened for this mode.
                                    ipWriter.WriteEndElement();
                                }
                            }
                            // Closes FluoroModes, which is written even when disabled so that its
                            // flag is saved.
                            ipWriter.WriteEndElement(); // fermeture du fluo
                            #endregion

                            #endregion
                        
                            // Closes the Workstation element; the root is closed after the loop
                            // and WriteEndDocument then ends the document.
                            ipWriter.WriteEndElement(); // fermeture generator
                        }

                        // fermeture liste genreator
                        
                        ipWriter.WriteEndElement();

                        // fin du document
                        ipWriter.WriteEndDocument();
                    }
                }
                catch (System.IO.DirectoryNotFoundException)
                {
                    // When the folder is missing, it is created and the whole write runs again
                    // from the start with the same parameters; any other exception is not caught
                    // here and reaches the caller unchanged.
                    PlatinumTools.createDirectory(this.mySettingsDirectory);
                    this.setParameters(parameters);
                }
            }
        }
        #endregion
    }
}
