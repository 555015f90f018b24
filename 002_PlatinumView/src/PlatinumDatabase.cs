/*
 * Plain data holders that record which configuration groups belong to a workstation, a generator
 * or a fluoro mode. The groups are focal spots, exposure techniques, fluoro settings,
 * magnifications, film screens, curves and dose. Most constructors only store the references they
 * are given. GeneratorID and FluoroModesID also inspect each group's items and set that group's
 * isEnabled to false when none of the checked items can be selected. Because the same references
 * are stored, this changes the caller's own objects. GeneratorID is itself a set of FluoroModesID
 * entries, so a generator carries its per-mode settings as members.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PlatinumView
{
    /// <summary>
    /// Pairs a workstation id and its mode id with one correspondence set per configuration group;
    /// each set can be switched off through its own isEnabled flag without emptying it.
    /// </summary>
    public class PlatinumWSCorrespondanceTable
    {
        //Element we gonna sort out the DB according to
        public string WSid;
        //And its lower level
        public string MODEid;

        //Corressponding arrays
        public CorrespondanceEnabled myFocalSpotCorrespondances, myExposureTechniquesCorrespondances, myMagnificationCorrespondances, myABSCorrespondances, myFluoroModeCorrespondances, myFilmScreenCorrespondances, myFluoroDoseCorrespondances, myABSCurvesCorrespondances, myFluoroToRadCurvesCorrespondances;
    }

    #region SYSID
    public class SystemID
    {
        public FocalSpots myFocalSpots;
        public ExposureTechniques myExposureTechniques;
        public FluoroABS myFluoroABS;
        public FluoroModes myFluoroModes;
        public Magnifications myMag;
        public FilmScreens myFS;
        public FluoroDose myDoseLevel;
        public FluoroCurve myABSCurve;
        public FluoroCurve myToRadCurve;

        /// <summary>
        /// Stores the nine groups exactly as given; unlike GeneratorID and FluoroModesID, nothing
        /// is inspected or disabled here.
        /// </summary>
        public SystemID(FocalSpots spots, ExposureTechniques expos, FluoroABS ABS, FluoroModes fModes, Magnifications MAG, FilmScreens FS, FluoroCurve absCurve, FluoroCurve toRadCurve, FluoroDose doseLevel)
        {
            myFocalSpots = spots;
            myExposureTechniques = expos;
            myFluoroABS = ABS;
            myFluoroModes = fModes;
            myMag = MAG;
            myFS = FS;
            myDoseLevel = doseLevel;
            myToRadCurve = toRadCurve;
            myABSCurve = absCurve;
        }
    }
    #endregion

    #region GENID
    /// <summary>
    /// The set holds FluoroModesID entries; FluoroModesID does not override Equals, so two entries
    /// built from equal data are still distinct set members.
    /// </summary>
    public class GeneratorID : HashSet<FluoroModesID>
    {
        public string myWSid;
        public FocalSpots myFocalSpots;
        public ExposureTechniques myExposureTechniques;
        public Magnifications myMag;
        public FilmScreens myFS;
        public FluoroModes myFluoroModes;

        public GeneratorID(FocalSpots spots, ExposureTechniques expos, Magnifications MAG, FilmScreens FS, FluoroModes FM, string wsID)
        {
            // These checks only ever clear isEnabled and never set it back to true, so a group
            // disabled once stays disabled even if its items become selectable later. The fluoro
            // check looks at the continuous and pulsed items but not at disabled, so a group whose
            // only selectable item is disabled is still switched off. A null group or item throws
            // NullReferenceException.
            if (!FM.continuous.canBeSelected && !FM.HLContinuous.canBeSelected && !FM.HLPulsed.canBeSelected && !FM.pulsed.canBeSelected)//No Fluoro mode chosen can be selected
                FM.isEnabled = false;
            if (!MAG.bigSize.canBeSelected && !MAG.entireSize.canBeSelected && !MAG.mediumSize.canBeSelected && !MAG.smallSize.canBeSelected)//No Mag chosen can be selected
                MAG.isEnabled = false;
            if (!FS.FS1.canBeSelected && !FS.FS2.canBeSelected && !FS.FS3.canBeSelected)//No fim screen chosen can be selected
                FS.isEnabled = false;

            myWSid = wsID;
            myFocalSpots = spots;
            myExposureTechniques = expos;
            myMag = MAG;
            myFS = FS;
            myFluoroModes = FM;
        }
    }
    #endregion

    #region FMID
    public class FluoroModesID
    {
        public string myFMid;
        public FluoroABS myFluoroABS;
        public FluoroCurve myFluoroABSCurve;
        public FluoroCurve myFluoroToRadCurve;
        public FluoroDose myFluoroDose;

        public FluoroModesID(FluoroABS ABS, FluoroCurve absCurve, FluoroCurve fluoroToRadCurve, FluoroDose doseLevel, string fmid)
        {
            // The ABS group stays enabled only through kv or kvMa, and the inactive item is not
            // checked. The dose check does count the disabled item, so a dose group whose only
            // selectable item is disabled stays enabled.
            if (!ABS.kv.canBeSelected && !ABS.kvMa.canBeSelected)//ABS mode chosen can NOT be selected
                ABS.isEnabled = false;
            if (!absCurve.one.canBeSelected && !absCurve.two.canBeSelected && !absCurve.three.canBeSelected)//No ABS curve chosen can be selected
                absCurve.isEnabled = false;
            if (!fluoroToRadCurve.one.canBeSelected && !fluoroToRadCurve.two.canBeSelected && !fluoroToRadCurve.three.canBeSelected)//No Fluoro to rad curve chosen can be selected
                fluoroToRadCurve.isEnabled = false;
            if (!doseLevel.one.canBeSelected && !doseLevel.two.canBeSelected && !doseLevel.disabled.canBeSelected)//No Dose mode chosen can be selected
                doseLevel.isEnabled = false;

            myFluoroABS = ABS;
            myFluoroABSCurve = absCurve;
            myFluoroToRadCurve = fluoroToRadCurve;
            myFluoroDose = doseLevel;
            myFMid = fmid;
        }
    }

    #endregion

    #region DATABASEID
    public class DatabaseID : SystemID
    {
        public Workstations myWS;

        /// <summary>
        /// Adds only the workstation; every other group goes through the SystemID constructor
        /// unchanged.
        /// </summary>
        public DatabaseID(FocalSpots spots, ExposureTechniques expos, FluoroABS ABS, FluoroModes fModes, Magnifications MAG, FilmScreens FS, Workstations WS, FluoroCurve absCurve, FluoroCurve toRadCurve, FluoroDose doseLevel) : base(spots, expos, ABS, fModes, MAG, FS, absCurve, toRadCurve, doseLevel)
        {
            myWS = WS;
        }
    }
    #endregion

    //---------------------------------------

    public class CorrespondanceEnabled : HashSet<IDTuple>
    {
        /// <summary>
        /// Defaults to true, so a new correspondence set counts as enabled until something clears
        /// the flag; clearing it leaves the IDTuple entries in place.
        /// </summary>
        public bool isEnabled = true;
    }

    //WorkstationExamConfiguration
    public class GeneratorAPR : APR
    {
        public ImagerExamID myContext;

        public GeneratorAPR(APR apr, ImagerExamID context)
        {
            // fill runs before the context is attached, so the instance carries the APR data
            // together with the imager exam context it applies to.
            this.fill(apr);
            myContext = context;
        }
    }

    //WorkstationConfiguration
    public class WorkstationConfiguration
    {
        /// <summary>
        /// Generator id this workstation configuration belongs to, kept as text.
        /// </summary>
        public string wsGeneID;
        //texpos table valid in Workstation configuration menu
        public ExposureTechniques myExposureTechniques;
        // Encoders in Workstation configuration menu
        public FluoroModes myFluoroModes;
        public Magnifications myMag;
        public FilmScreens myFS;

        //Generator xml parameters in Workstation configuration menu
        public FocalSpots myFocalSpots;
        public FluoroABS myFluoroABS;
        public FluoroCurve myFluoroABSCurve;
        public FluoroDose myFluoroDose;
        public FluoroCurve myFluoroToRadCurve;
    }
}
