/*
 * Plain data holders for joystick calibration, with a center deadzone and four edge margins per
 * stick, two extra rotation margins on the three-axis stick, and four sticks plus one percentage
 * setting grouped together.
 */
using System;
using System.Xml.Serialization;

namespace PlatinumView
{
   public class TwoAxisJoysticksCalibration
    {
        public UInt16 centerDeadzone;
        public UInt16 leftMargin;
        public UInt16 rightMargin;
        public UInt16 topMargin;
        public UInt16 bottomMargin;
    }

   public class ThreeAxisJoysticksCalibration : TwoAxisJoysticksCalibration
   {
       public UInt16 clockwiseMargin;
       public UInt16 anticlockwiseMargin;
   }

   public class JoysticksCalibration
   {
       public TwoAxisJoysticksCalibration J1Calibration;
       public TwoAxisJoysticksCalibration J2Calibration;
       /// <summary>
       /// J3 is the only three-axis stick, which matches J3 being the only joystick with a z axis
       /// in CommandsPosition.
       /// </summary>
       public ThreeAxisJoysticksCalibration J3Calibration;
       public TwoAxisJoysticksCalibration J4Calibration;
       public UInt16 maximumPercentageJog;
   }
}
