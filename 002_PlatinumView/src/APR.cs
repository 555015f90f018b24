using System;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;

namespace PlatinumView
{
	/// <summary>
	/// One exposure preset. It does not override Equals or GetHashCode, so each instance is a
	/// separate HashSet entry even when all values match another.
	/// </summary>
	public class APR
	{
        public string patientType;
        public double kV; //kV value
        public double mA;	//mA value
        public double ms;	//ms value
        public double mas;	//mAs or ?% value (for AOP)
        public double opacityDensity;
        public bool leftAECEnabled;
        public bool rightAECEnabled;
        public bool centerAECEnabled;
        public string focalSpot;	//Focal spot mm
        public string filmScreen;	//F/S SS xxx
        public string exposureTechnique;	//Exposure Technique (Mode)
        public double fKv;
        public double fMa;
        public string mode;
        public double PPS;
        public string mag;	//Magnification?
        public string ABS;	//Rate
        public string curveABS;//FThysicianPreferenceCurve Analog/Digital ABS
        public string curveRAD;//Physician PreferenceCurve Digital RAD (Dose_Level)
        public string doseLevel;	//Dose Level
        public string viewPosition; //View Position
        public string patientPosition; //Patient Position
        public string patientPositionDetails; //Patient Position Details
        public string tableAPRid;
        //Grid Control ==> Grid_Movemente, st_Grid
        public bool gridPresence;
        //Collimator Configuration ==>
        //X_AP, T_AP, D_AP, R_AP or CF_AP, XC, Y_Table, X_Table
        public double collimatorXAperture;	//Aperture_X
        public double collimatorYAperture;	//Aperture_Y
        public string collimatorIrisAperture;	//Automatic_Manual
        public string collimatorFilter;	//Technique Type
        public bool collimatorAutomaticMode;
        /// <summary>
        /// Null means no scan count was given; fill copies the null as is.
        /// </summary>
        public double? nbScans = null;
        public UnitValue scanAngle; //Scan_Angle
        public UnitValue scanLength; //Scan_Length
        public UnitValue initialTOD; //Initial_TOD
        public UnitValue scanInterval; //Scan_Interval
        // STQA tests specific
        public UnitValue tomofocal;

        public APR()
        {
        }

        /// <summary>
        /// Deep copy constuctor for APR
        /// </summary>
        /// <param name="apr">The APR to copy</param>
        public APR(APR apr)
        {
            // fill leaves patientType untouched, so the copy constructor sets it afterwards;
            // without this line the copy's patientType would stay null.
            fill(apr);
            patientType = apr.patientType;
        }

        /// <summary>
        /// Overwrites this preset's values with those of apr but keeps this instance's patientType,
        /// so it can apply another preset's settings without changing the patient type. A null apr
        /// throws NullReferenceException.
        /// </summary>
        public void fill(APR apr)
        {
            kV = apr.kV;
            mA = apr.mA;
            ms = apr.ms;
            mas = apr.mas;
            opacityDensity = apr.opacityDensity;
            leftAECEnabled = apr.leftAECEnabled;
            rightAECEnabled = apr.rightAECEnabled;
            centerAECEnabled = apr.centerAECEnabled;
            focalSpot = apr.focalSpot;
            filmScreen = apr.filmScreen;
            exposureTechnique = apr.exposureTechnique;
            fKv = apr.fKv;
            fMa = apr.fMa;
            mode = apr.mode;
            PPS = apr.PPS;
            mag = apr.mag;
            ABS = apr.ABS;
            curveABS = apr.curveABS;
            curveRAD = apr.curveRAD;
            doseLevel = apr.doseLevel;
            viewPosition = apr.viewPosition;
            patientPosition = apr.patientPosition;
            patientPositionDetails = apr.patientPositionDetails;
            tableAPRid = apr.tableAPRid;
            gridPresence = apr.gridPresence;
            collimatorXAperture = apr.collimatorXAperture;
            collimatorYAperture = apr.collimatorYAperture;
            collimatorIrisAperture = apr.collimatorIrisAperture;
            collimatorFilter = apr.collimatorFilter;
            collimatorAutomaticMode = apr.collimatorAutomaticMode;
            scanAngle = apr.scanAngle;
            scanLength = apr.scanLength;
            initialTOD = apr.initialTOD;
            scanInterval = apr.scanInterval;
            nbScans = apr.nbScans;
            tomofocal = apr.tomofocal;
        }
	}
}
