/*
 * Holds protocol constants as static members grouped into nested static classes. Each group pairs
 * a command string with the integer or byte codes for its settings. No logic runs here; callers
 * compare against these values or send them. The echo string and its two end characters are public
 * static fields rather than constants, so any code can reassign them at runtime.
 */
using System;

namespace PlatinumView
{
    public static class Indico100Protocol
    {
        /// <summary>
        /// Unlike the const members below, these three are mutable static fields, so a change made
        /// by any caller is seen by every other user of the class.
        /// </summary>
        public static string echo = "EC";
        public static char echoAPREndChar = '1';
        public static char echoWSEndChar  = '2';

        /// <summary>
        /// Result codes for a DAP test; Failed is zero, so a default-initialized int reads as
        /// Failed rather than InProgress.
        /// </summary>
        public static class DAPTestValue
        {
            public const int InProgress = 2;
            public const int Passed = 1;
            public const int Failed = 0;
        }

        /// <summary>
        /// Byte status codes run from 0x1 to 0x9 with no zero entry, so a default byte value of 0
        /// matches none of these names.
        /// </summary>
        public static class GeneratorStatus
        {
            public const Byte initialization = 0x1;
            public const Byte standby = 0x2;
            public const Byte preparationStarted = 0x3;
            public const Byte rad = 0x4;
            public const Byte continuousFluoro = 0x5;
            public const Byte pulseFluoro = 0x6;
            public const Byte highLevelFluoro = 0x7;
            public const Byte calibration = 0x8;
            public const Byte error = 0x9;
        }

        #region Required by GoLAN TableWorkstation Projects(2.0)
            public static class FilmScreens
            {
                public const String command = "";
                public const int FS3 = 3;
                public const int FS2 = 2;
                public const int FS1 = 1;                

            }
            // Magnifications
            public static class Magnifications
            {
                public const String command = "";
                public const int entireSize = 3;
                public const int bigSize = 2;
                public const int mediumSize = 1;
                public const int smallSize = 0;                
            }
            // Focal Spots
            public static class FocalSpots
            {
                public const String command = "";
                public const int micro = 2;
                public const int large = 1;
                public const int small = 0;
            }
            public static class ActiveBackScatter
            {
                public const String command = "";
                public const int fullRegulation = 2;
                public const int kvRegulation = 1;
                public const int inactive = 0;
            }
            /// <summary>
            /// As in the other setting groups here, zero means disabled, so a zero-initialized
            /// setting is off.
            /// </summary>
            public static class FluoroDose
            {
                public const String command = "";
                public const int two = 2;
                public const int one = 1;
                public const int disabled = 0;                
            }
            public static class FluoroCurve
            {
                public const String command = "";
                public const int three = 3;
                public const int two = 2;
                public const int one = 1;
                public const int disabled = 0;                          
            }
            /// <summary>
            /// Zero is disabled and the four active modes are numbered 1 to 4, with the high-level
            /// variants taking 3 and 4.
            /// </summary>
            public static class FluoroscopyModes
            {
                public const String command = "";
                public const int HLPulsed = 4;
                public const int HLContinuous = 3;
                public const int pulsed = 2;
                public const int continuous = 1;
                public const int disabled = 0;
            }
            public static class ExposureTechniques
            {
                public const String command = "ET";
                public const int AECmA = 2;
                public const int mAs = 1;
                public const int mAmS = 0;                
            }
            /// <summary>
            /// ABS holds the same three codes as ActiveBackScatter (fullRegulation 2, kvRegulation
            /// 1, inactive 0), so a value from one compares equal to the same-named member of the
            /// other.
            /// </summary>
            public static class ABS
            {
                public const String command = "";
                public const int fullRegulation = 2;
                public const int kvRegulation = 1;
                public const int inactive = 0;
            }

            // Receptor Orientation
            public static class ReceptorOrientation
            {
                public const String command = "ARO";               // Auto Receptor Orientation
                /// <summary>
                /// Unknown takes the highest code, 0x02, above the two real orientations Portrait 0
                /// and Landscape 1.
                /// </summary>
                public const int Unknown   = 0x02;
                public const int Landscape = 0x01;
                public const int Portrait  = 0x00;
            }

            #endregion

    
    }
}
