/*
 * Converts between the integer and string codes used for device settings and the names of the UI
 * resources (icons and images) shown for them. Each nested static class groups the constants of
 * one setting. Most of these classes pair a getResource lookup with a getDBResources method, which
 * runs each id in an observable collection through getResource and collects the results as
 * StringResources or IntResources. The mode and imager classes also convert both ways between
 * database strings and integer constants, and PlatinumModes additionally converts between a mode
 * and a numeric status. When a value is not recognised, some methods throw an exception and others
 * return an empty string.
 */
namespace PlatinumView
{
    public static class PlatinumIDs
    {
        public static class TomosExamTypes
        {
            public const int ReferenceCalibration = 0;
            public const int UserAcquisition = 1;
            public const int GeometryCalibration = 2;
            public const int CollimatorCalibration = 3;

            /// <summary>
            /// Converts a Tomos exam type constant to its string name; any value outside the four
            /// constants throws.
            /// </summary>
            public static string getTomosExamType(int examType)
            {
                switch (examType)
                {
                    case ReferenceCalibration:
                        return "reference";
                    case UserAcquisition:
                        return "";
                    case GeometryCalibration:
                        return "geometry";
                    case CollimatorCalibration:
                        return "collimator";
                    default:
                        throw new System.Exception("Unknown Tomos exam type!");
                }
            }
        }

        public static class PlatinumModes
        {
            /// <summary>
            /// The mode constants are contiguous from 0 to 6, and getStatusFrom repeats these exact
            /// values as literals, so renumbering them here would silently break that method.
            /// </summary>
            public const int Tracking = 0;
            public const int Direct = 1;
            public const int Stitching = 2;
            public const int Tomography = 3;
            public const int None = 4;
            public const int Urology = 5;
            public const int Tomosynthesis = 6;

            /// <summary>
            /// Parses a database mode string into its constant, the inverse of getDatabaseMode.
            /// Matching is exact and case-sensitive, so "Direct" throws, and a null mode throws at
            /// the first Equals. "radio" maps to Tracking and "suspension" maps to None, so the
            /// strings differ from the constant names.
            /// </summary>
            public static int getMode(string mode)
            {
                if (mode.Equals("direct"))
                    return Direct;
                else if (mode.Equals("radio"))
                    return Tracking;
                else if (mode.Equals("suspension"))
                    return None;
                else if (mode.Equals("tomography"))
                    return Tomography;
                else if (mode.Equals("stitching"))
                    return Stitching;
                else if (mode.Equals("urology"))
                    return Urology;
                else if (mode.Equals("tomosynthesis"))
                    return Tomosynthesis;
                else
                    throw new System.Exception("Unknown platinum mode!");
            }

            /// <summary>
            /// Inverse of getMode: getMode(getDatabaseMode(m)) returns m for each of the seven
            /// constants, and any other integer throws.
            /// </summary>
            public static string getDatabaseMode(int mode)
            {
                switch (mode)
                {
                    case Direct:
                        return "direct";
                    case None:
                        return "suspension";
                    case Stitching:
                        return "stitching";
                    case Tomography:
                        return "tomography";
                    case Tracking:
                        return "radio";
                    case Urology:
                        return "urology";
                    case Tomosynthesis:
                        return "tomosynthesis";
                    default:
                        throw new System.Exception("Unknown database mode!");
                }
            }

            /// <summary>
            /// Derives a mode from a status code and an alignment flag, checking in order. Status 6
            /// gives Stitching and 5 gives Tomography only when aligned, and 4 gives Direct only
            /// when not aligned; 8, 9 and 10 ignore the flag. Anything left falls to the final
            /// test, where aligned gives Tracking and unaligned throws. Example: (6, false) passes
            /// every check and throws, while (4, true) returns Tracking.
            /// </summary>
            public static int getModeFrom(ushort status, bool aligned)
            {
                if (status == 6)
                {
                    if (aligned)
                        return Stitching;
                }
                if (status == 5)
                {
                    if (aligned)
                        return Tomography;
                }
                if (status == 4)
                {
                    if (!aligned)
                        return Direct;
                }
                if (status == 8)
                    return None;
                if (status == 9)
                    return Urology;
                if (status == 10)
                    return Tomosynthesis;

                if (aligned)
                    return Tracking;
                else
                    throw new System.Exception("Unable to convert infos to Platinum mode");
            }

            /// <summary>
            /// Reverse of getModeFrom, using the constants' values as literals: 2→6, 3→5, 1→4, 4→8,
            /// 5→9, 6→10. Tracking (0) also maps to 4, so the status alone cannot separate Tracking
            /// from Direct. getModeFrom needs the aligned flag for that: status 4 with aligned true
            /// returns Tracking, and with false returns Direct.
            /// </summary>
            public static int getStatusFrom(int mode)
            {
                switch (mode)
                {
                    case 2:
                        return 6;
                    case 3:
                        return 5;
                    case 1:
                        return 4;
                    case 4:
                        return 8;
                    case 5:
                        return 9;
                    case 0:
                        return 4;
                    case 6:
                        return 10;
                    default:
                        throw new System.Exception("Unable to convert infos to Platinum mode");
                }
            }

            /// <summary>
            /// Takes a mode constant, despite the parameter name, and returns its workstation icon
            /// key. Every key returned here also appears in PlatinumWorkstations.getIcons. An
            /// unknown value yields an empty string instead of throwing.
            /// </summary>
            public static string getResource(int status)
            {
                string ret = "";

                if (status == Direct)
                    ret = "directWorkstation";
                else if (status == None)
                    ret = "suspensionWorkstation";
                else if (status == Stitching)
                    ret = "stitchingWorkstation2";
                else if (status == Tomography)
                    ret = "tomoWorkstation";
                else if (status == Tracking)
                    ret = "normalWorkstation";
                else if (status == Urology)
                    ret = "UROWS";
                else if (status == Tomosynthesis)
                    ret = "tomosWS";

                return ret;
            }

            /// <summary>
            /// Builds one entry per database mode string, keyed by the mode constant written as
            /// text. For example, "radio" gives key "0" with resource "normalWorkstation". An
            /// unrecognised string throws from getMode and aborts the whole list.
            /// </summary>
            public static StringResources getDBResources(System.Collections.ObjectModel.ObservableCollection<string> ids)
            {
                StringResources resources = new StringResources();
                foreach (string id in ids)
                    resources.Add(new StringResource(getMode(id) + "", getResource(getMode(id))));
                return resources;
            }
            
            /// <summary>
            /// Here the ids are already mode constants, so they serve directly as keys. An unknown
            /// id produces an entry with an empty resource name rather than an exception.
            /// </summary>
            public static IntResources getDBResources(System.Collections.ObjectModel.ObservableCollection<int> ids)
            {
                IntResources resources = new IntResources();
                foreach (int id in ids)
                    resources.Add(new IntResource(id, getResource(id)));
                return resources;
            }
         
        }

        public static class PatientTypes
        {
            public const string baby = "BABY";
            public const string thin = "THIN";
            public const string normal = "NORMAL";
            public const string fat = "FAT";
            /// <summary>
            /// NONE is the one patient type whose image key does not follow the "…PatientImage"
            /// pattern.
            /// </summary>
            public const string none = "NONE";



            /// <summary>
            /// Comparison is case-sensitive against the uppercase constants, so "baby" matches
            /// nothing and yields an empty string; a null id throws at the first Equals.
            /// </summary>
            public static string getResource(string id)
            {
                string ret = "";

                if (id.Equals(baby))
                    ret = "BabyPatientImage";
                else if (id.Equals(thin))
                    ret = "ThinPatientImage";
                else if (id.Equals(normal))
                    ret = "NormalPatientImage";
                else if (id.Equals(fat))
                    ret = "FatPatientImage";
                else if (id.Equals(none))
                    ret = "noModeImage";

                return ret;
            }


            /// <summary>
            /// Ids are kept unchanged as keys, and entries follow the collection's order. The
            /// remaining classes repeat this pattern.
            /// </summary>
            public static StringResources getDBResources(System.Collections.ObjectModel.ObservableCollection<string> ids)
            {
                StringResources resources = new StringResources();
                foreach (string id in ids)
                    resources.Add(new StringResource(id, getResource(id)));
                return resources;
            }
        }

        public static class Magnifications
        {
            /// <summary>
            /// The nominal level uses the word "Nominal", while the zoom levels are the digit
            /// strings "1" to "3".
            /// </summary>
            public const string normal = "Nominal";
            public const string zoom1 = "1";
            public const string zoom2 = "2";
            public const string zoom3 = "3";

            /// <summary>
            /// Each zoom step maps to a progressively larger magnification icon; any other string,
            /// including "0", gives an empty string.
            /// </summary>
            public static string getResource(string id)
            {
                string ret = "";

                if (id.Equals(normal))
                    ret = "minMagnification";
                else if (id.Equals(zoom1))
                    ret = "medMagnification";
                else if (id.Equals(zoom2))
                    ret = "bigMagnification";
                else if (id.Equals(zoom3))
                    ret = "fullMagnification";

                return ret;
            }

            public static StringResources getDBResources(System.Collections.ObjectModel.ObservableCollection<string> ids)
            {
                StringResources resources = new StringResources();
                foreach (string id in ids)
                    resources.Add(new StringResource(id, getResource(id)));
                return resources;
            }
        }

        public static class FocalSpots
        {
            public const string large = "LARGE";
            public const string small = "SMALL";
            public const string micro = "MICRO";


            /// <summary>
            /// Focal spot codes are matched case-sensitively; an unmatched code gives an empty
            /// string.
            /// </summary>
            public static string getResource(string id)
            {
                string ret = "";

                if (id.Equals(large))
                    ret = "largeFocusImage";
                else if (id.Equals(small))
                    ret = "smallFocusImage";
                else if (id.Equals(micro))
                    ret = "microFocusImage";

                return ret;

            }

            public static StringResources getDBResources(System.Collections.ObjectModel.ObservableCollection<string> ids)
            {
                StringResources resources = new StringResources();
                foreach (string id in ids)
                    resources.Add(new StringResource(id, getResource(id)));
                return resources;
            }
        }

        public static class FilmScreens
        {
            public const string filmScreen1 = "FS_1";
            public const string filmScreen2 = "FS_2";
            public const string filmScreen3 = "FS_3";

            /// <summary>
            /// Maps "FS_1" to "FS_3" onto the icons "fs1" to "fs3"; anything else gives an empty
            /// string.
            /// </summary>
            public static string getResource(string id)
            {
                string ret = "";

                if (id.Equals(filmScreen1))
                    ret = "fs1";
                else if (id.Equals(filmScreen2))
                    ret = "fs2";
                else if (id.Equals(filmScreen3))
                    ret = "fs3";

                return ret;
            }

            public static StringResources getDBResources(System.Collections.ObjectModel.ObservableCollection<string> ids)
            {
                StringResources resources = new StringResources();
                foreach (string id in ids)
                    resources.Add(new StringResource(id, getResource(id)));
                return resources;
            }
        }

     
        public static class Doses
        {
            public const string dose0 = "0";
            public const string dose1 = "1";
            public const string dose2 = "2";

            /// <summary>
            /// Doses "0" to "2" are shifted by one onto the icons "curve1" to "curve3", so dose "0"
            /// shares its icon with curve "1".
            /// </summary>
            public static string getResource(string id)
            {
                string ret = "";

                if (id.Equals(dose0))
                    ret = "curve1";
                else if (id.Equals(dose1))
                    ret = "curve2";
                else if (id.Equals(dose2))
                    ret = "curve3";

                return ret;
            }

            public static StringResources getDBResources(System.Collections.ObjectModel.ObservableCollection<string> ids)
            {
                StringResources resources = new StringResources();
                foreach (string id in ids)
                    resources.Add(new StringResource(id, getResource(id)));
                return resources;
            }
        }

        public static class Curves
        {
            public const string curve0 = "0";
            public const string curve1 = "1";
            public const string curve2 = "2";
            public const string curve3 = "3";

            /// <summary>
            /// Curves "1" to "3" map to the icon with the same number, and "0" maps to the disabled
            /// icon. Compare Doses, where the same strings are offset by one.
            /// </summary>
            public static string getResource(string id)
            {
                string ret = "";

                if (id.Equals(curve0))
                    ret = "curveDisabled";
                else if (id.Equals(curve1))
                    ret = "curve1";
                else if (id.Equals(curve2))
                    ret = "curve2";
                else if (id.Equals(curve3))
                    ret = "curve3";

                return ret;
            }

            public static StringResources getDBResources(System.Collections.ObjectModel.ObservableCollection<string> ids)
            {
                StringResources resources = new StringResources();
                foreach (string id in ids)
                    resources.Add(new StringResource(id, getResource(id)));
                return resources;
            }
        }

    
        public static class ScopyModes
        {
            public const string continuous = "CONT";
            public const string highLevelContinuous = "HLCONT";
            public const string off = "OFF";
            public const string pulsed = "PULSE";
            public const string highLevelPulsed = "HLPULSE";


            /// <summary>
            /// The high-level scopy variants use the icon name of the base mode with an "HL"
            /// prefix.
            /// </summary>
            public static string getResource(string id)
            {
                string ret = "";

                if (id.Equals(continuous))
                    ret = "continuedMode";
                else if (id.Equals(highLevelContinuous))
                    ret = "HLcontinuedMode";
                else if (id.Equals(off))
                    ret = "noFluoro";
                else if (id.Equals(pulsed))
                    ret = "pulsedMode";
                else if (id.Equals(highLevelPulsed))
                    ret = "HLpulsedMode";

                return ret;
            }

            public static StringResources getDBResources(System.Collections.ObjectModel.ObservableCollection<string> ids)
            {
                StringResources resources = new StringResources();
                foreach (string id in ids)
                    resources.Add(new StringResource(id, getResource(id)));
                return resources;
            }
        }

        /// <summary>
        /// Each imager has two string forms: a database name converted by getDatabaseImager and
        /// getImager, and an icon key from getResource. The database name "eol" belongs to the wifi
        /// constant.
        /// </summary>
        public static class PlatinumImagers
        {
            public const int drfCRCassettes = 0;
            public const int flash = 1;
            public const int wifi = 2;

            /// <summary>
            /// An unknown imager value gives an empty string, whereas getDatabaseImager throws for
            /// the same input.
            /// </summary>
            public static string getResource(int imager)
            {


                string ret = "";

                if (imager == PlatinumIDs.PlatinumImagers.drfCRCassettes)
                    ret = "filmImager";
                else if (imager == PlatinumIDs.PlatinumImagers.wifi)
                    ret = "eolImager";
                else if (imager == PlatinumIDs.PlatinumImagers.flash)
                    ret = "flashImager";

                return ret;
            }

            public static string getDatabaseImager(int imager)
            {
                switch (imager)
                {
                    case drfCRCassettes:
                        return "base";
                    case wifi:
                        return "eol";
                    case flash:
                        return "flash";
                    default:
                        throw new System.Exception("Unknown database imager!");
                }
            }

            /// <summary>
            /// Inverse of getDatabaseImager; matching is case-sensitive, and any other string
            /// throws.
            /// </summary>
            public static int getImager(string imager)
            {
                if (imager.Equals("base"))
                    return drfCRCassettes;
                else if (imager.Equals("eol"))
                    return wifi;
                else if (imager.Equals("flash"))
                    return flash;
                else
                    throw new System.Exception("Unknown platinum imager!");
            }

            /// <summary>
            /// As with modes, keys are the imager constants written as text. For example, "eol"
            /// gives key "2" with resource "eolImager", and an unknown string throws, aborting the
            /// list.
            /// </summary>
            public static StringResources getDBResources(System.Collections.ObjectModel.ObservableCollection<string> ids)
            {
                StringResources resources = new StringResources();
                foreach (string id in ids)
                    resources.Add(new StringResource(getImager(id)+"", getResource(getImager(id))));
                return resources;
            }
            
            /// <summary>
            /// An unknown integer id produces an entry with an empty resource name instead of
            /// throwing.
            /// </summary>
            public static IntResources getDBResources(System.Collections.ObjectModel.ObservableCollection<int> ids)
            {
                IntResources resources = new IntResources();
                foreach (int id in ids)
                    resources.Add(new IntResource(id, getResource(id)));
                return resources;
            }
        }


        public static class ScopyABS
        {
            public const string off = "OFF";
            public const string kv = "ON_KV";
            public const string kvMa = "ON_KVMA";

            /// <summary>
            /// Maps the three ABS codes to their icons; any other code gives an empty string.
            /// </summary>
            public static string getResource(string id)
            {
                string ret = "";

                if (id.Equals(off))
                    ret = "noABS";
                else if (id.Equals(kv))
                    ret = "kvABS";
                else if (id.Equals(kvMa))
                    ret = "kvMaABS";

                return ret;
            }

            public static StringResources getDBResources(System.Collections.ObjectModel.ObservableCollection<string> ids)
            {
                StringResources resources = new StringResources();
                foreach (string id in ids)
                    resources.Add(new StringResource(id, getResource(id)));
                return resources;
            }
        }

        public static class PlatinumWorkstations
        {
        
            /// <summary>
            /// Each entry uses the same string as key and resource. The list covers every key
            /// PlatinumModes.getResource can return, plus workstation icons that no mode maps to.
            /// Each call builds a new list.
            /// </summary>
            public static StringResources getIcons()
            {
                return new StringResources()
                {
                    new StringResource("normalWorkstation", "normalWorkstation"),
                    new StringResource("directWorkstation", "directWorkstation"),
                    new StringResource("wallstandWorkstation", "wallstandWorkstation"),
                    new StringResource("tomoWorkstation", "tomoWorkstation"),
                    new StringResource("tube2Workstation", "tube2Workstation"),
                    new StringResource("stitchingWorkstation2", "stitchingWorkstation2"),
                    new StringResource("statifWorkstation", "statifWorkstation"),
                    new StringResource("statifTableWorkstation", "statifTableWorkstation"),
                    new StringResource("suspensionWorkstation", "suspensionWorkstation"),
                    new StringResource("flashTrackingWS", "flashTrackingWS"),
                    new StringResource("flashStitchingWS", "flashStitchingWS"),
                    new StringResource("flashTomoWS", "flashTomoWS"),
                    new StringResource("UROWS", "UROWS"),
                    new StringResource("tomosWS", "tomosWS"),
                };
            }
        }
        
        public static class TableAPR
        {
             /// <summary>
             /// Table position icon names, held as a set for membership checks; each call builds a
             /// new set.
             /// </summary>
             public static System.Collections.Generic.HashSet<string> getIcons()
            {
                return new System.Collections.Generic.HashSet<string>()
                {
                    "loadingPosition",
                "normalPosition",
                "verticalPosition",
                "reversedVerticalPosition",
                "directPosition",
                "vertical110Position",
                "vertical150Position",
                "vertical180Position",
                "reversedDirectPosition",
                "reversedVertical110Position",
                "reversedVertical150Position",
                "reversedVertical180Position",
                "abdomenPosition",
                "anklePosition",
                "neckPosition",
                "footPosition",
                "kneePosition",
                "lungPosition",
                "shoulderPosition",
                "inciDownPosition",
                "inciUpPosition"
            };
            }
        }

        public class DosimetricOptions
        {
            public const int DAP = 0;
            public const int AK = 1;
        }

        public class CollimatorFilters
        {
            /// <summary>
            /// Filter numbering starts at 1 for no filter. The value 0 is reserved for disabled,
            /// and none of the methods below has a case for it.
            /// </summary>
            public const int f_none = 1;
            public const int f_2al = 2;
            public const int f_1al1cu = 3;
            public const int f_1al2cu = 4;
            public const int disabled = 0;

            /// <summary>
            /// Parses with Convert.ToInt32: a non-numeric string throws FormatException, and a null
            /// string gives 0, which is disabled.
            /// </summary>
            public static int getFilter(string filter)
            {
                return System.Convert.ToInt32(filter);
            }

            /// <summary>
            /// Unlike getResource, an unknown id, including disabled, returns "Unknown" rather than
            /// an empty string.
            /// </summary>
            public static string getName(int id)
            {
                switch (id)
                {
                    case f_none:
                        return "none";
                    case f_2al:
                        return "2Al";
                    case f_1al1cu:
                        return "AlCu";
                    case f_1al2cu:
                        return "Al2Cu";
                    default:
                        return "Unknown";
                }
            }

            public static string getResource(int id)
            {
                string ret = "";

                if (id == f_none)
                    ret = "filterNoneImage";
                else if (id == f_2al)
                    ret = "filter2AlImage";
                else if (id == f_1al1cu)
                    ret = "filterAlCuImage";
                else if (id == f_1al2cu)
                    ret = "filterAl2CuImage";

                return ret;
            }

            /// <summary>
            /// An unmatched id, such as disabled, keeps the brush created first, which has the
            /// default colour.
            /// </summary>
            public static System.Windows.Media.SolidColorBrush getColour(int id)
            {
                System.Windows.Media.SolidColorBrush ret = new System.Windows.Media.SolidColorBrush();

                if (id == f_none)
                    ret = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);
                else if (id == f_2al)
                    ret = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)(System.Windows.Media.ColorConverter.ConvertFromString("#9c9c9c")));
                else if (id == f_1al1cu)
                    ret = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)(System.Windows.Media.ColorConverter.ConvertFromString("#b19b70")));
                else if (id == f_1al2cu)
                    ret = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)(System.Windows.Media.ColorConverter.ConvertFromString("#ac8d51")));

                return ret;
            }

            /// <summary>
            /// Each string id is parsed once, and that number drives both the resource and the
            /// colour, while the original string stays as the key. For example, "3" gives
            /// filterAlCuImage with its colour. A non-numeric id throws and aborts the list.
            /// </summary>
            public static StringColouredResources getFilterResources(System.Collections.ObjectModel.ObservableCollection<string> ids)
            {
                StringColouredResources resources = new StringColouredResources();
                foreach (string id in ids)
                {
                    int iD = getFilter(id);
                    resources.Add(new StringColouredResource(id, getResource(iD), getColour(iD)));
                }
                return resources;
            }
        }


        public static class CassetteCuts
        {
            /// <summary>
            /// Counts down from nb to 1 and skips positions 6 and above. For example, nb = 8 gives
            /// keys "5" to "1" with resources "cassetteCut5" to "cassetteCut1", in that order. An
            /// nb of 0 or less gives an empty list.
            /// </summary>
            public static StringResources getCutsResources(int nb)
            {
                int position = nb;
                StringResources resources = new StringResources();
                for (; position > 0; position--)
                {
                    if (position < 6)
                    {
                        StringResource res = new StringResource("" + position, "cassetteCut" + position);
                        resources.Add(res);
                    }
                }
                return resources;
            }
        }

        public static class BodyParts
        {
            public const string spine = "SPINE";
            public const string abdomen = "ABDOMEN";
            public const string pelvis = "PELVIS";
            public const string crane = "CRANE";
            public const string legs = "LEGS";
            public const string arms = "ARMS";
            public const string thorax = "THORAX";
        }

        public static class CameraDisplayModes
        {
            public const int RTSP = 0;
            public const int DirectShow = 1;
        }

        public static class CameraRotationModes
        {
            public const int zero = 0;
            public const int plus90 = 1;
            public const int inverted = 2;
            public const int minus90 = 3;
        }

        public static class CustomButtonFunction
        {
            public const int Microphone = 0;
            public const int SaveLIH = 1;
        }

        public static class DNR
        {
            public const int Disabled = 0;
            public const int x4 = 1;
            public const int x8 = 2;
        }

        public static class ExposureTechniques
        {
            public const string troisPoints = "MAMS";
            public const string aecFull = "AEC_OD";
            public const string aecDeuxPoints = "AEC_ODMA";
            public const string deuxPoints = "MAS";
        }

        public static class GeneratorTypes
        {
            public const int CMPExtended_IQ = 0;
            public const int Indico100 = 1;
        }

        public static class JoysticksBoards
        {
            public const int Sintesy = 0;
            public const int Rennoto = 1;
        }

        /// <summary>
        /// LED colour codes start at 2; no constants are defined for 0 or 1.
        /// </summary>
        public static class LEDColours
        {
            public const int Purple = 2;
            public const int MidnightBlue = 3;
            public const int OceanBlue = 4;
            public const int SkyBlue = 5;
            public const int Turquoise = 6;
            public const int Green = 7;
            public const int GreenApple = 8;
            public const int Yellow = 9;
            public const int Orange = 10;
            public const int Red = 11;
            public const int Pink = 12;
            public const int Magenta = 13;
            public const int White = 14;
            public const int BlinkingAllColor = 15;
            public const int SlowChanging = 16;
        }

        public static class Lateralities
        {
            public const string right = "R";
            public const string left = "L";
            public const string unavailable = "U";
            public const string both = "B";
        }

        public static class LightModes
        {
            public const int None = 0;
            public const int FullAuto = 1;
            public const int LightWhenJoysticksAreMoved = 2;
        }

        public static class MulticlientsModes
        {
            public const int SingleConsole = 0;
            public const int MasterConsole = 1;
            public const int SlaveConsole = 2;
        }

        public static class PatientPositions
        {
            public const string headFirstProne = "HFP";
            public const string headFirstDecubitusRight = "HFDR";
            public const string feetFirstdecubitusRight = "FFDR";
            public const string feetFirstProne = "FFP";
            public const string headFirstSupine = "HFS";
            public const string headFirstDecubitusLeft = "HFDL";
            public const string feetFirstDecubitusLeft = "FFDL";
            public const string feetFirstSupine = "FFS";
        }

        public static class ScopyBips
        {
            public const int regular = 0;
            public const int beginEnd = 1;
        }

        public static class Skins
        {
            public const int Original = 0;
            public const int Gold = 1;
            public const int Orange = 2;
        }

        public static class StaticFlips
        {
            public const int reversedBoth = 0;
            public const int reversedHorizontal = 1;
            public const int reversedVertical = 2;
            public const int normal = 3;
        }

        // Levels of App.currentUserIdentification (App.loggedAs)
        public static class UserIdentification
        {
            public const int OPERATOR = 0;
            public const int TECHNICIAN = 1;
            public const int DEVELOPER = 2;
        }

        /// <summary>
        /// Answers the tomography page's process waits for after a table APR (the numbers
        /// TomosTests posts for the same table events: 24 APR loaded, 36 APR cancelled).
        /// </summary>
        public static class Status
        {
            public const int APR_END = 24;
            public const int APR_CANCEL = 36;
        }

        public static class ViewPositions
        {
            public const string anteriorPosterior = "AP";
            public const string posteriorAnterior = "PA";
            public const string leftLateral = "LL";
            public const string rightlateral = "RL";
            public const string rightlateralDecubitus = "RLD";
            public const string leftLateralDecubitus = "LLD";
            public const string rightLateralOblique = "RLO";
            public const string leftLateralOblique = "LLO";
        }
    }

}
