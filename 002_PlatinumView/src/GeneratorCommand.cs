/*
 * Defines option sets, parameter records and a serial-port base class for talking to a generator.
 * Each option set groups Item objects, where value is a code string and canBeSelected says whether
 * the option is offered, and setValues flips those flags as a group. The parameter and update
 * classes carry radiography, fluoroscopy, system, DAP and configuration values; nullable fields
 * stay null until something assigns them. GeneratorSerialClass opens and closes the COM port under
 * a static lock shared by every instance. Its command methods are virtual and return false until a
 * derived class overrides them.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Text;
using System.Threading;
using System.Windows.Threading;

namespace PlatinumView
{
    /// <summary>
    /// Two byte codes, one per timer; nothing here assigns them, so both start at zero.
    /// </summary>
    public class FluoroTimeResetModes
    {
        public byte intervalTimer;
        public byte accumulativeTimer;
    };
    /// <summary>
    /// Exposure technique options; mAmS, mAs and AECmA get codes "0", "1" and "2", and AECAuto has
    /// no code.
    /// </summary>
    public class ExposureTechniques
    {
        public ExposureTechniques()
        {
            mAmS = new Item();
            mAs = new Item();
            AECAuto = new Item();
            AECmA = new Item();

            mAmS.value = "0";
            mAmS.canBeSelected = true;
            mAs.value = "1";
            mAs.canBeSelected = true;
            AECmA.value = "2";
            AECmA.canBeSelected = true;
            // AECAuto has a null value and starts unselectable, so any code that reads its value
            // must handle null.
            AECAuto.value = null;
            AECAuto.canBeSelected = false;
        }

        public Item mAmS;
        public Item mAs;
        public Item AECmA;
        public Item AECAuto;

        /// <summary>
        /// Sets all four flags, AECAuto included, so setValues(true) makes AECAuto selectable even
        /// though its value is still null.
        /// </summary>
        public void setValues(bool val)
        {
            mAmS.canBeSelected = val;
            mAs.canBeSelected = val;
            AECmA.canBeSelected = val;
            AECAuto.canBeSelected = val;
        }
    };
    /// <summary>
    /// All three Items keep their defaults: a null value and canBeSelected false.
    /// </summary>
    public class DAPTest
    {
        public DAPTest()
        {
            testing = new Item();
            failed = new Item();
            passed = new Item();
        }

        public Item testing;
        public Item failed;
        public Item passed;
    };
    /// <summary>
    /// Three independent field flags; any combination is allowed, including none set.
    /// </summary>
    public class AECFields
    {
        public bool leftAEC;
        public bool centerAEC;
        public bool rightAEC;

        public override string ToString()
        {
            // With only the center field set this yields "Left=False; Center=True; Right=False",
            // because bool converts to "True" or "False".
            return "Left="+ leftAEC + "; Center="+centerAEC + "; Right=" +rightAEC;
        }
    };
    /// <summary>
    /// Fluoro mode options with codes "0" to "4"; disabled is the only one that starts
    /// unselectable.
    /// </summary>
    public class FluoroModes
    {
        public FluoroModes()
        {
            disabled = new Item();
            continuous = new Item();
            pulsed = new Item();
            HLContinuous = new Item();
            HLPulsed = new Item();

            disabled.value = "0";
            disabled.canBeSelected = false;
            continuous.value = "1";
            continuous.canBeSelected = true;
            pulsed.value = "2";    
            pulsed.canBeSelected = true; 
            HLContinuous.value = "3";
            HLContinuous.canBeSelected = true; 
            HLPulsed.value = "4";
            HLPulsed.canBeSelected = true; 
        }

        /// <summary>
        /// Defaults to true; nothing in this class reads or changes it.
        /// </summary>
        public bool isEnabled = true;

        public Item disabled;
        public Item continuous;
        public Item pulsed;
        public Item HLContinuous;
        public Item HLPulsed;

        /// <summary>
        /// Leaves disabled out, so it stays unselectable even after setValues(true).
        /// </summary>
        public void setValues(bool val)
        {
            continuous.canBeSelected = val;
            pulsed.canBeSelected = val;
            HLContinuous.canBeSelected = val;
            HLPulsed.canBeSelected = val;
        }
    };
    /// <summary>
    /// ABS options with codes "0" to "2", all selectable at first.
    /// </summary>
    public class FluoroABS
    {
        public FluoroABS()
        {
            inactive = new Item();
            kv = new Item();
            kvMa = new Item();

            inactive.value = "0";
            inactive.canBeSelected = true;
            kv.value = "1";
            kv.canBeSelected = true;
            kvMa.value = "2";
            kvMa.canBeSelected = true;
        }

        public bool isEnabled = true;

        public Item inactive;
        public Item kv;
        public Item kvMa;

        public void setValues(bool val)
        {
            inactive.canBeSelected = val;
            kv.canBeSelected = val;
            kvMa.canBeSelected = val;
        }
    };
    /// <summary>
    /// Dose options with codes "0" to "2", all selectable at first; FluoroCurve builds on this set.
    /// </summary>
    public class FluoroDose
    {
        public Item one;
        public Item two;
        public Item disabled;

        public bool isEnabled = true;

        public FluoroDose()
        {
            disabled = new Item();
            one = new Item();
            two = new Item();

            disabled.value = "0";
            disabled.canBeSelected = true;
            one.value = "1";
            one.canBeSelected = true;
            two.value = "2";
            two.canBeSelected = true;
        }

        /// <summary>
        /// Changes all three flags together, including disabled, unlike FluoroModes.setValues.
        /// </summary>
        public void setValues(bool val)
        {
            disabled.canBeSelected = val;
            one.canBeSelected = val;
            two.canBeSelected = val;
        }
    }
    /// <summary>
    /// Inherits disabled, one and two from FluoroDose and adds three with code "3"; the base
    /// constructor runs first, so all four Items exist after construction.
    /// </summary>
    public class FluoroCurve : FluoroDose
    {
        public Item three;

        public FluoroCurve()
        {
            three = new Item();
            three.value = "3";
            three.canBeSelected = true;
        }
        /// <summary>
        /// The base method is not virtual, so this one hides it. It runs only when the call goes
        /// through a FluoroCurve-typed reference; through a FluoroDose reference, three keeps its
        /// old flag.
        /// </summary>
        public void setValues(bool val)
        {
            // The base call updates the three inherited Items first; only three is set here.
            base.setValues(val);
            three.canBeSelected = val;
        }
    }
    /// <summary>
    /// One selectable option: the code string used for it and whether it may currently be chosen.
    /// </summary>
    public class Item
    {
        public string value;
        public bool canBeSelected;
    };
    /// <summary>
    /// Magnification options with codes "0" to "3", all selectable at first.
    /// </summary>
    public class Magnifications
    {
        public Magnifications()
        {
            smallSize = new Item();
            mediumSize = new Item();
            bigSize = new Item();
            entireSize = new Item();

            smallSize.value = "0";
            smallSize.canBeSelected = true;
            mediumSize.value = "1";    
            mediumSize.canBeSelected = true; 
            bigSize.value = "2";
            bigSize.canBeSelected = true; 
            entireSize.value = "3";
            entireSize.canBeSelected = true; 
        }

        public bool isEnabled = true;

        public Item smallSize;
        public Item mediumSize;
        public Item bigSize;
        public Item entireSize;

        public void setValues(bool val)
        {
            smallSize.canBeSelected = val;
            mediumSize.canBeSelected = val;
            bigSize.canBeSelected = val;
            entireSize.canBeSelected = val;
        }
    };
    /// <summary>
    /// Focal spot options with codes "0" (small), "1" (large) and "2" (micro).
    /// </summary>
    public class FocalSpots
    {
        public FocalSpots()
        {
            small = new Item();
            large = new Item();
            micro = new Item();

            small.value = "0";
            small.canBeSelected = true;
            large.value = "1";    
            large.canBeSelected = true; 
            micro.value = "2";
            micro.canBeSelected = true; 
        }

        public Item small;
        public Item large;
        public Item micro;

        public void setValues(bool val)
        {
            small.canBeSelected = val;
            large.canBeSelected = val;
            micro.canBeSelected = val;
        }
    };
    /// <summary>
    /// Film screen codes start at "1" rather than "0", so FS1 to FS3 map to "1" to "3".
    /// </summary>
    public class FilmScreens
    {
        public FilmScreens()
        {
            FS1 = new Item();
            FS2 = new Item();
            FS3 = new Item();

            FS1.value = "1";
            FS1.canBeSelected = true;
            FS2.value = "2";
            FS2.canBeSelected = true;
            FS3.value = "3";
            FS3.canBeSelected = true;
        }

        public bool isEnabled = true;

        public Item FS1;
        public Item FS2;
        public Item FS3;

        public void setValues(bool val)
        {
            FS1.canBeSelected = val;
            FS2.canBeSelected = val;
            FS3.canBeSelected = val;
        }
    };
    /// <summary>
    /// Six workstation options with codes "1" to "6", all selectable at first.
    /// </summary>
    public class GeneWorkstations
    {
        public GeneWorkstations()
        {
            WS1 = new Item();
            WS2 = new Item();
            WS3 = new Item();
            WS4 = new Item();
            WS5 = new Item();
            WS6 = new Item();

            WS1.canBeSelected = true;
            WS1.value = "1";
            WS2.canBeSelected = true;
            WS2.value = "2";
            WS3.canBeSelected = true;
            WS3.value = "3";
            WS4.canBeSelected = true;
            WS4.value = "4";
            WS5.canBeSelected = true;
            WS5.value = "5";
            WS6.canBeSelected = true;
            WS6.value = "6";
        }

        public Item WS1;
        public Item WS2;
        public Item WS3;
        public Item WS4;
        public Item WS5;
        public Item WS6;

        public void setValues(bool val)
        {
            WS1.canBeSelected = val;
            WS2.canBeSelected = val;
            WS3.canBeSelected = val;
            WS4.canBeSelected = val;
            WS5.canBeSelected = val;
            WS6.canBeSelected = val;
        }
    };
    /// <summary>
    /// A set of GeneratorIDs, with standard HashSet rules so duplicates are ignored, plus the
    /// workstation option set passed to the constructor.
    /// </summary>
    public class GeneratorWorkstationsConfiguration : System.Collections.Generic.HashSet<GeneratorID>
    {
        GeneWorkstations myGeneratorWorkstations;
        /// <summary>
        /// Not set by this class, so it is false unless a caller assigns it.
        /// </summary>
        public bool isDAPEnabled;

        /// <summary>
        /// Stores the reference it is given, not a copy, so later flag changes on that
        /// GeneWorkstations show through getWorkstationsList.
        /// </summary>
        public GeneratorWorkstationsConfiguration(GeneWorkstations ws)
        {
            myGeneratorWorkstations = ws;
        }

        public GeneWorkstations getWorkstationsList()
        {
            return myGeneratorWorkstations;
        }
    }
    /// <summary>
    /// Fluoro values held as numbers and strings; the timers are split into minute and second bytes
    /// for the cumulative and current time.
    /// </summary>
    public class FluoroSettingsUpdates
    {
        public double kVp;
        public double mA;
        public double PPS;
        public byte cumulMn;
        public byte cumulSec;
        public byte currentMn;
        public byte currentSec;
        public string Mode;
        public string ABS;
        public string Magnification;
        public string DoseLevel;
        public string FluoroToRadkVCurveTransfert;
        public string ABSCurve;
    };
    /// <summary>
    /// System state: the workstation as a string, heat units as percentages, and whether exposures
    /// are blocked.
    /// </summary>
    public class SystemSettingsUpdates
    {
        public string Workstation;
        public int AnodeHUPercentage;
        public int HousingHUPercentage;
        public bool XRaysForbidden;
    }
    /// <summary>
    /// Nullable test and status fields start null, which distinguishes "not reported" from a
    /// reported zero.
    /// </summary>
    public class DAPSettingsUpdates
    {
        public DoseValue DapAccumulated;
        public DoseValue DapLastExposure;
        public int? DapTestValue = null;
        public int? DapStatus = null;
        public int? DapTestResult = null;
    };
    /// <summary>
    /// The code strings currently selectable in each option group. None of the sets is created
    /// here, so each stays null until assigned.
    /// </summary>
    public class GeneratorSelectables
    {
       public  HashSet<string> magSelectables;
       public  HashSet<string> absSelectables;
       public  HashSet<string> scopyModesSelectables;
       public  HashSet<string> filmScreensSelectables;
       public  HashSet<string> exposureTechniqueSelectables;
       public  HashSet<string> focalSpotsSelectables;
       public  HashSet<string> doseLevelSelectables;
       public  HashSet<string> absCurveSelectables;
       public  HashSet<string> toRadCurveSelectables;
       public  PlatinumHashSet<WorkstationID> workstationsSelectables;
       /// <summary>
       /// Starts true; nothing in this class changes it.
       /// </summary>
       public  bool scopyActive = true;
    };
    /// <summary>
    /// Radiography values held as numbers and strings, with AEC field flags as an AECFields object.
    /// </summary>
    public class RadioSettingsUpdates
    {
        public double kVp;
        public double mA;
        public double ms;
        public double mAs;
        public string ExposureTechnic; 
        public string FocusSelection;
        public double AECDensity;
        public AECFields AECFieldSelection;
        public string AECFilmscreen;
        public bool AECLock;
    };
    /// <summary>
    /// Fluoro parameters as raw codes; each nullable field is null when no value has been given.
    /// </summary>
    public class FluoroscopyParameters
    {
        public byte? kVp = null;
        public double? mA = null;
        public double? PPS = null;
        /// <summary>
        /// Unlike the other nullable fields, this starts at 0, so ToString prints a value for it
        /// even when nothing has been set.
        /// </summary>
        public double? IntervalTimer = 0;
        public double? AccumulativeTimer = null;
        public byte? Mode = null;
        public byte? ABS = null;
        public char? Magnification = null;
        public byte? DoseLevel = null;
        /// <summary>
        /// These two are not nullable, so they read as 0 when unset and cannot signal "absent".
        /// </summary>
        public byte FluoroToRadkVCurveTransfert;
        public byte ABSCurve;

        /// <summary>
        /// Builds the text from kVp, mA, PPS, IntervalTimer and Mode only. Each part after the
        /// first starts with "- " and has no space before the dash. With kVp 70 and the rest at
        /// their defaults, the result is "kVp : 70- mA : null- PPS : null- Initial IntervalTimer :
        /// 0 (mn)- Mode : null".
        /// </summary>
        public override string ToString()
        {
            string str = "";
            if (kVp != null)
                str += "kVp : " + kVp;
            else
                str += "kVp : null";
            if (mA != null)
                str += "- mA : " + mA;
            else
                str += "- mA : null";
            if (PPS != null)
                str += "- PPS : " + PPS;
            else
                str += "- PPS : null";
            if (IntervalTimer != null)
                str += "- Initial IntervalTimer : " + IntervalTimer + " (mn)";
            else
                str += "- Initial IntervalTimer : null";
            if (Mode != null)
                str += "- Mode : " + Mode;
            else
                str += "- Mode : null";
            return str;
        }
    };
    /// <summary>
    /// Radiography parameters as raw codes; nullable fields are null until given.
    /// </summary>
    public class RadiographyParameters
    {
        public byte? kVp = null;
        public double? mA = null;
        public double? ms = null;
        public double? mAs = null;
        public byte? ExposureTechnic = null;
        public byte? FocusSelection = null;
        /// <summary>
        /// Signed byte, so the density can be negative, from -128 to 127.
        /// </summary>
        public sbyte? AECDensity = null;
        public AECFields AECFieldSelection;
        public byte? AECFilmscreen = null;
        /// <summary>
        /// AECFieldSelection has no initializer and stays null until assigned; AECLock starts
        /// false.
        /// </summary>
        public bool AECLock = false;

        /// <summary>
        /// Covers kVp, mA, ms and mAs only, in the same "- " joined format as the fluoro version;
        /// with mAs 10 and the rest null it gives "kVp : null- mA : null- ms : null- mAs : 10".
        /// </summary>
        public override string ToString()
        {
            string str = "";
            if (kVp != null)
                str += "kVp : " + kVp;
            else
                str += "kVp : null";
            if (mA != null)
                str += "- mA : " + mA;
            else
                str += "- mA : null";
            if (ms != null)
                str += "- ms : " + ms;
            else
                str += "- ms : null";
            if (mAs != null)
                str += "- mAs : " + mAs;
            else
                str += "- mAs : null";
            return str;
        }
    };
    /// <summary>
    /// System state codes; the nullable bytes start null and the flags start false.
    /// </summary>
    public class SystemParameter
    {
        public byte? Workstation;
        public byte? AnodeHUPercentage;
        public byte? HousingHUPercentage;
        public byte? GeneratorStatus;
        public bool AnodeHeatLimitOverride = false;
        public bool BuckySelection = false;
        public bool TomoSelection = false;
        public bool ProgrammingMode = false;
        public int CineRunTimeCapacity;
        public bool TableDirection;
        public bool TubeSelection;
        public bool forbidXR;
    };
    /// <summary>
    /// DAP readings and test results; each is null until reported.
    /// </summary>
    public class DapParameters
    {
        public int? DapAccumulated;
        public double? DapRate;
        public int? DapStatus;
        public int? DapTestValue;
        public int? DapTestResult;
    };
    /// <summary>
    /// Generator ratings and identity; the nullable fields start null, meaning not yet known.
    /// </summary>
    public class GeneratorConfiguration
    {
        public ushort? KiloWattRating = null;
        public ushort? KiloWattMax = null;
        public ushort? mAMax = null;
        public ushort? kVMax = null;
        public string FilamentType;
        public string SoftwareRevision;
        public bool? DualSpeed = null;
        public ushort? NumberOfTube = null;
        public bool? SetFactoryDefault = null;
    };
    /// <summary>
    /// The constructor is protected, so instances come only from derived classes. These inherit the
    /// port handling and override the command methods they support.
    /// </summary>
    class GeneratorSerialClass
    {
        /// <summary>
        /// Static, so every instance and subclass shares one lock, and port open and close calls
        /// never overlap across instances.
        /// </summary>
        protected static readonly object RS232Lock = new object();

        protected GeneratorSerialClass()
        {
        }

        /// <summary>
        /// Public and not used by this base class.
        /// </summary>
        public GeneratorService myInterface;
        public SerialPort _serialPort;
        Logs myLogs = Logs.Instance;

        /// <summary>
        /// Returns true on failure and false on success. A UnauthorizedAccessException triggers a
        /// retry after 3000 ms. If all four attempts are denied, the method returns true after
        /// about 9 seconds (three waits). Any other exception is logged and ends the loop at once,
        /// also returning true.
        /// </summary>
        public virtual bool OpenCOM(ushort portNumber)
        {
            bool error = true;
            int numTimesTryOpen = 0;
            while (numTimesTryOpen <= 3 && error != false)
            {
                try
                {
                    lock (RS232Lock)
                    {
                        // A new SerialPort is built on every attempt; portNumber 3 gives "COM3" at
                        // 19200 baud, no parity, 8 data bits and two stop bits.
                        _serialPort = new SerialPort("COM" + portNumber, 19200, Parity.None, 8, StopBits.Two);
                        // Reads that wait longer than 100 ms throw a TimeoutException instead of
                        // blocking.
                        _serialPort.ReadTimeout = 100;
                        // The character with code 3 becomes NewLine, so ReadLine and WriteLine end
                        // messages with it instead of a line break.
                        string ch = string.Format("{0}", Convert.ToChar(3));
                        _serialPort.NewLine = ch;
                        // ASCII encoding turns any character above 127 into '?' when writing.
                        _serialPort.Encoding = Encoding.ASCII;
                        _serialPort.Open();
                    }
                    // Reached only after Open() succeeds without throwing; this ends the retry
                    // loop.
                    error = false;
                }
                catch (UnauthorizedAccessException ex0) /* exception if another application is accessing the port */
                {
                    myLogs.addLogEntry("Generator serial port access denied - retrying 3 times" + PlatinumTools.getEntireExceptionMessage(ex0), 1);
                    numTimesTryOpen += 1;
                    // After the fourth denial the count passes 3, so the loop stops here without
                    // sleeping again.
                    if (numTimesTryOpen > 3)
                    {
                        break;
                    }
                    Thread.Sleep(3000);
                }
                catch (Exception e)
                {
                    // Errors other than access denied are not retried, because retrying would not
                    // change the outcome.
                    myLogs.addLogEntry("Generator Service opn com port - "+PlatinumTools.getEntireExceptionMessage(e), 1);    
                    break;
                }
            }
            return error;
        }
        /// <summary>
        /// Needs OpenCOM to have assigned _serialPort first; it closes only an open port and logs
        /// errors instead of rethrowing.
        /// </summary>
        public virtual void CloseCOM()
        {
            if (_serialPort.IsOpen)
            {
                try
                {
                    lock (RS232Lock)
                        _serialPort.Close();
                }
                catch (Exception e)
                {
                    myLogs.addLogEntry("GeneratorService didn't succeed in closing serial port" + PlatinumTools.getEntireExceptionMessage(e), 1);
                }
            }
        }
        
        //send rad kVp command to generator 
        public virtual bool SetRad_kVp(byte kVp)
        {
            // Every command method in this base returns false without touching the port; callers
            // get false for any command a derived class does not override.
            return false;
        }

        /// <summary>
        /// The faster flag is passed through to overrides; this base ignores it.
        /// </summary>
        public virtual bool SetRad_kVpPlus(bool faster)
        {
            return false;
        }

        public virtual bool SetRad_kVpMinus(bool faster)
        {
            return false;
        }
        //send rad mA command to generator 
        public virtual bool SetRad_mA(double mA)
        {
            return false;
        }

        public virtual bool SetRad_mAPlus(bool faster)
        {
            return false;
        }

        public virtual bool SetRad_mAMinus(bool faster)
        {
            return false;
        }
        //send rad ms command to generator 
        public virtual bool SetRad_ms(double ms)
        {
            return false;
        }

        public virtual bool SetRad_msPlus(bool faster)
        {
            return false;
        }

        public virtual bool SetRad_msMinus(bool faster)
        {
            return false;
        }
        //send rad mAs command to generator 
        public virtual bool SetRad_mAs(double mAs)
        {
            return false;
        }

        public virtual bool SetRad_mAsPlus(bool faster)
        {
            return false;
        }

        public virtual bool SetRad_mAsMinus(bool faster)
        {
            return false;
        }

        /// <summary>
        /// Base version requests nothing and reports false.
        /// </summary>
        public virtual bool getGeneratorInformation()
        {
            return false;
        }
        //ExposureTechnique command to generator 
        public virtual bool SetExposureTechnic(byte ExposureTechnique)
        {
            return false;
        }
        //Workstation command to generator 
        public virtual bool SetWorkstation(byte Workstation)
        {
            return false;
        }
        //AECFields command to generator 
        public virtual bool SetAECFields(AECFields Fields)
        {
            return false;
        }
        //AEC film screen command to generator 
        public virtual bool SetAECFimScreen(byte Filmscreens)
        {
            return false;
        }

        /// <summary>
        /// The set argument is passed through to overrides and ignored here.
        /// </summary>
        public virtual bool switchToTomographyMode(byte set)
        {
            return false;
        }

        //AECDensity command to generator 
        public virtual bool SetAECDensity(sbyte Density)
        {
            return false;
        }
        //FocalSpot selection command to generator 
        public virtual bool SetFocalSpot(byte focalSpot)
        {
            return false;
        }
        //AECLock command to generator 
        public virtual bool SetAECLock(bool locked)
        {
            return false;
        }
        //send fluoro kVp command to generator 
        public virtual bool SetFluoro_kVp(byte kVp)
        {
            return false;
        }

        public virtual bool SetFluoro_kVpPlus(bool faster)
        {
            return false;
        }

        public virtual bool SetFluoro_kVpMinus(bool faster)
        {
            return false;
        }
        //send fluoro mA command to generator 
        public virtual bool SetFluoro_mA(double mA)
        {
            return false;
        }

        public virtual bool SetFluoro_mAPlus(bool faster)
        {
            return false;
        }

        public virtual bool SetFluoro_mAMinus(bool faster)
        {
            return false;
        }
        //Fluoro ABS command to generator 
        public virtual bool SetFluoro_ABS(byte ABS)
        {
            return false;
        }
        //Fluoro PPS command to generator 
        public virtual bool SetFluoro_PPS(Single PPS)
        {
            // PPS is a Single here, while the other fluoro setters take byte or double.
            return false;
        }

        /// <summary>
        /// Unlike the kVp and mA step methods, the PPS steps take no faster flag.
        /// </summary>
        public virtual bool SetFluoro_PPSPlus()
        {
            return false;
        }

        public virtual bool SetFluoro_PPSMinus()
        {
            return false;
        }
        //Fluoro Mode command to generator 
        public virtual bool SetFluoro_Mode(byte Mode)
        {
            return false;
        }
        //Magnification command to generator 
        public virtual bool SetFluoro_Mag(char Mag)
        {
            return false;
        }
        // FluoroTimeReset type command to generator
        public virtual bool SetFluoroTimeReset(byte Mode)
        {
            return false;
        }
        //set Fluoro ABS-Curve type command to generator
        public virtual bool SetFluoroABSCurve(byte curve)
        {
            return false;
        }

        public virtual bool SetFluoroToRadTransferCurve(byte curve)
        {
            return false;
        }

        public virtual bool SetFluoroDoseLevel(byte dose)
        {
            return false;
        }
        //set DAP Reset command to generator
        public virtual bool SetDAPReset()
        {
            return false;
        }
        //start DAP test command to generator
        public virtual bool StartDAPTest()
        {
            return false;
        }

        public virtual bool askForDAPStatus()
        {
            return false;
        }

        public virtual bool askDAPTestResult()
        {
            return false;
        }

        /// <summary>
        /// Two overloads: the radiography one also takes a workstation code, while the fluoro one
        /// takes only its parameter object.
        /// </summary>
        public virtual bool SetAPR(RadiographyParameters radio, byte workstationID)
        {
            return false;
        }
        
        public virtual bool SetAPR(FluoroscopyParameters fluoro)
        {
            return false;
        }

        /// <summary>
        /// An empty handler; nothing in this class attaches it to _serialPort, so any hookup and
        /// parsing are left to derived classes.
        /// </summary>
        public virtual void _serialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
        }

        /// <summary>
        /// Always returns 0 here, whatever the input.
        /// </summary>
        public virtual int GetCheckSum(string data)
        {
            return 0;
        }

        /// <summary>
        /// Returns an empty string; reading from the port is left to overrides.
        /// </summary>
        public virtual string ReadData()
        {
            return "";
        }
    }
}
