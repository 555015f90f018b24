/*
 * Turns raw joystick readings into CommandsPosition snapshots and raises FireCommandsPosition only
 * when something changed enough to report. Each axis goes through the LUT and then axisTreatment,
 * and each button through buttonTreatment. Both compare against myPos, the previous reading, and
 * axes also against lastSent. The shared mustBeSent flag is cleared at the start of each process
 * call and set by any helper that detects a change. That flag is why the helpers must only run
 * inside processRennoto or processZalmerel.
 */
using System;
using System.Linq;
using System.IO.Ports;
using System.Windows;

namespace PlatinumView
{
    public class JoysticksProcessor
    {
        #region Class events
        public delegate void FireCommandsPositionHandler(object sender, ObjectEventArgs<CommandsPosition> e);
        public event FireCommandsPositionHandler FireCommandsPosition;
        /// <summary>
        /// Per-call flag; once true, axisTreatment skips its checks because the snapshot will be
        /// sent anyway.
        /// </summary>
        bool mustBeSent = false;
        #endregion

        LUT myLUT;
        CommandsPosition myPos=new CommandsPosition();
        /// <summary>
        /// Last snapshot actually raised to listeners. Axis drift is measured against it so that
        /// slow movement still gets reported once it adds up.
        /// </summary>
        CommandsPosition lastSent = new CommandsPosition();
        App myApp = (App)App.Current;
        Logs myLogs = Logs.Instance;

        public JoysticksProcessor(LUT lookuptable)
        {
            myLUT = lookuptable;
        }

       /// <summary>
       /// Maps the incoming raw values in place through the LUT, so the caller's object is modified
       /// and then kept as myPos. Convert.ToUInt32 throws OverflowException on a negative raw
       /// value. J3z is not mapped here, and compressor button changes alone do not trigger a send.
       /// </summary>
       public void processRennoto(CommandsPosition joys)
        {
            mustBeSent = false;
            joys.J1x = myLUT.getPercentValue(Convert.ToUInt32(joys.J1x), 1, 1);
            axisTreatment(myPos.J1x, joys.J1x, lastSent.J1x, out joys.J1x);
            joys.J1y = myLUT.getPercentValue(Convert.ToUInt32(joys.J1y), 1, 2);
            axisTreatment(myPos.J1y, joys.J1y, lastSent.J1y, out joys.J1y);
            joys.J2x = myLUT.getPercentValue(Convert.ToUInt32(joys.J2x), 2, 1);
            axisTreatment(myPos.J2x, joys.J2x, lastSent.J2x, out joys.J2x);
            joys.J2y = myLUT.getPercentValue(Convert.ToUInt32(joys.J2y), 2, 2);
            axisTreatment(myPos.J2y, joys.J2y, lastSent.J2y, out joys.J2y);
            joys.J3x = myLUT.getPercentValue(Convert.ToUInt32(joys.J3x), 3, 1);
            axisTreatment(myPos.J3x, joys.J3x, lastSent.J3x, out joys.J3x);
            joys.J3y = myLUT.getPercentValue(Convert.ToUInt32(joys.J3y), 3, 2);
            axisTreatment(myPos.J3y, joys.J3y, lastSent.J3y,out joys.J3y);
            joys.J4x = myLUT.getPercentValue(Convert.ToUInt32(joys.J4x), 4, 1);
            axisTreatment(myPos.J4x, joys.J4x, lastSent.J4x, out joys.J4x);
            joys.J4y = myLUT.getPercentValue(Convert.ToUInt32(joys.J4y), 4, 2);
            axisTreatment(myPos.J4y, joys.J4y, lastSent.J4y, out joys.J4y);

            if (myPos.centerPanelPressed != joys.centerPanelPressed ||
                myPos.centerTiltingPressed != joys.centerTiltingPressed ||
                myPos.centerTubePressed != joys.centerTubePressed ||
                myPos.colMaxPressed != joys.colMaxPressed ||
                myPos.colMedPressed != joys.colMedPressed ||
                myPos.colMinPressed != joys.colMinPressed ||
                myPos.J1_DM != joys.J1_DM ||
                myPos.J2_DM != joys.J2_DM ||
                myPos.J3_DM != joys.J3_DM ||
                myPos.J4_DM != joys.J4_DM ||
                myPos.LIHPressed != joys.LIHPressed ||
                myPos.microPressed != joys.microPressed ||
                myPos.movePressed != joys.movePressed ||
                myPos.prepPressed != joys.prepPressed ||
                myPos.radPressed != joys.radPressed ||
                myPos.scopyPressed != joys.scopyPressed)
            {
                mustBeSent = true;
            }

            // Performance logging records scopy press and release edges, and records rad only when
            // it is newly pressed while prep is held.
            if (Convert.ToBoolean(myApp.settings.PerformanceTests))
            {
                if (joys.scopyPressed && !myPos.scopyPressed)
                {
                    myLogs.scopyPressed();
                }
                else if (!joys.scopyPressed && myPos.scopyPressed)
                {
                    myLogs.scopyReleased();
                }
                if (joys.radPressed && !myPos.radPressed && joys.prepPressed)
                {
                    myLogs.radPressed();
                }
            }

            // Keeps a reference, not a copy; listeners receive a clone, so they cannot alter myPos
            // or lastSent.
            myPos = joys;
            if (mustBeSent)
            {
                lastSent = myPos;
                CommandsPosition copy = joys.Clone() as CommandsPosition;
                if (FireCommandsPosition != null) FireCommandsPosition(this, new ObjectEventArgs<CommandsPosition>(copy));
            }
        }

       /// <summary>
       /// Builds a fresh snapshot from a board read. Axes go through the LUT and change detection,
       /// and buttons are decoded from the buts_Dinp bit string. centerPanel, centerTube,
       /// centerTilting, LIH and J4_DM are never set here, so they always stay false.
       /// </summary>
       public void processZalmerel(InputTDC myJoys)
       {
           mustBeSent = false;
           CommandsPosition joys = new CommandsPosition();

           // Binary text padded to 16 characters so that indexes are fixed. For example 5 becomes
           // 0000000000000101, where index 0 is the highest bit and index 15 is bit 0.
           string s = Convert.ToString(myJoys.buts_Dinp, 2);
           while (s.Count() < 16) { s = "0" + s; }

           joys.J1x = myLUT.getPercentValue(myJoys.J1x_TableLong, 1, 1);
           // Negated after the lookup to reverse this axis's direction; J3x at 457 gets the same
           // treatment.
           joys.J1x = -joys.J1x;
           axisTreatment(myPos.J1x, joys.J1x, lastSent.J1x, out joys.J1x);
           joys.J1y = myLUT.getPercentValue(myJoys.J1y_TableLat, 1, 2);
           axisTreatment(myPos.J1y, joys.J1y, lastSent.J1y, out joys.J1y);
           joys.J2x = myLUT.getPercentValue(myJoys.J2x_TableLongTilt, 2, 1);
           axisTreatment(myPos.J2x, joys.J2x, lastSent.J2x, out joys.J2x);
           joys.J2y = myLUT.getPercentValue(myJoys.J2y_TableHeight, 2, 2);
           axisTreatment(myPos.J2y, joys.J2y, lastSent.J2y, out joys.J2y);
           joys.J3x = myLUT.getPercentValue(myJoys.J3x_ArmLong, 3, 1);
           joys.J3x = -joys.J3x;
           axisTreatment(myPos.J3x, joys.J3x, lastSent.J3x, out joys.J3x);
           joys.J3y = myLUT.getPercentValue(myJoys.J3y_Sid, 3, 2);
           axisTreatment(myPos.J3y, joys.J3y, lastSent.J3y, out joys.J3y);
           joys.J3z = myLUT.getPercentValue(myJoys.J3z_Oblique, 3, 3);
           axisTreatment(myPos.J3z, joys.J3z, lastSent.J3z, out joys.J3z);
           joys.J4x = myLUT.getPercentValue(myJoys.J4_X, 4, 1);
           axisTreatment(myPos.J4x, joys.J4x, lastSent.J4x, out joys.J4x);
           joys.J4y = myLUT.getPercentValue(myJoys.J4_Y, 4, 2);
           axisTreatment(myPos.J4y, joys.J4y, lastSent.J4y, out joys.J4y);

           bool temp;

           // Indexes 0, 12 and 13 of the string are never read.
           buttonTreatment(3, s, myPos.J1_DM, out temp);
           joys.J1_DM = temp;
           buttonTreatment(2, s, myPos.J2_DM, out temp);
           joys.J2_DM = temp;
           buttonTreatment(1, s, myPos.J3_DM, out temp);
           joys.J3_DM = temp;
           buttonTreatment(4, s, myPos.colMaxPressed, out temp);
           joys.colMaxPressed = temp;
           buttonTreatment(5, s, myPos.colMedPressed, out temp);
           joys.colMedPressed = temp;
           buttonTreatment(6, s, myPos.colMinPressed, out temp);
           joys.colMinPressed = temp;
           buttonTreatment(7, s, myPos.scopyPressed, out temp);
           joys.scopyPressed = temp;
           buttonTreatment(8, s, myPos.microPressed, out temp);
           joys.microPressed = temp;
           buttonTreatment(9, s, myPos.movePressed, out temp);
           joys.movePressed = temp;
           buttonTreatment(10, s, myPos.compressorDownPressed, out temp);
           joys.compressorDownPressed = temp;
           buttonTreatment(11, s, myPos.compressorUpPressed, out temp);
           joys.compressorUpPressed = temp;
           buttonTreatment(14, s, myPos.radPressed, out temp);
           joys.radPressed = temp;
           buttonTreatment(15, s, myPos.prepPressed, out temp);
           joys.prepPressed = temp;

           if (Convert.ToBoolean(myApp.settings.PerformanceTests))
           {
               if (joys.scopyPressed && !myPos.scopyPressed)
               {
                   myLogs.scopyPressed();
               }
               else if (!joys.scopyPressed && myPos.scopyPressed)
               {
                   myLogs.scopyReleased();
               }
               if (joys.radPressed && !myPos.radPressed && joys.prepPressed)
               {
                   myLogs.radPressed();
               }
           }

           myPos = joys;
           if (mustBeSent)
           {
               lastSent = myPos;
               CommandsPosition copy = joys.Clone() as CommandsPosition;
               if (FireCommandsPosition != null) FireCommandsPosition(this, new ObjectEventArgs<CommandsPosition>(copy));
           }
       }

        /// <summary>
        /// newPos always equals initialNewPos; only mustBeSent changes. A send is requested when
        /// the change from the previous reading or from the last sent value reaches settings.delta,
        /// or when the axis returns to 0 while the last sent value was not 0, so a stop is always
        /// reported. Example with delta 5: previous 3, new 6 and last 0 give gaps of 3 and 6, and 6
        /// triggers a send.
        /// </summary>
        void axisTreatment(int previousPos, int initialNewPos, int last, out int newPos)
        {
            newPos = initialNewPos;
            if (!mustBeSent)
            {
                if (Math.Abs(newPos - previousPos) >= Convert.ToUInt32(myApp.settings.delta)
                    || Math.Abs(newPos - last) >= Convert.ToUInt32(myApp.settings.delta)
                    || (newPos == 0 && last != 0))
                {
                    mustBeSent = true;
                }
            }
        }

       /// <summary>
       /// Reads one character of the bit string; '0' means pressed, so the input is active low.
       /// Example: the string 0000000000000101 gives pressed at index 14 and released at index 15.
       /// Any change from the previous state requests a send.
       /// </summary>
       private void buttonTreatment(int beginIndex, string binaryChain, bool previousButtonState, out bool newButtonState)
       {
           string Tempoin = binaryChain.Substring(beginIndex, 1);
           newButtonState = Tempoin.Equals("0");
           if (newButtonState != previousButtonState) mustBeSent = true;
       }
    }
}
