/*
 * Holds one snapshot of joystick axis values (nine ints) and button states (eighteen bools), with
 * a copy method and an equality test that both cover every field. JoysticksProcessor builds these
 * snapshots, keeps the previous and last-sent ones, and hands clones to event listeners so they
 * never share its internal instances. Any field added here must also be added to Clone and
 * isTheSame, or copies and comparisons will silently drop it.
 */
using System;

namespace PlatinumView
{
    /// <summary>
    /// Mutable public fields; instances are passed by reference, so code that needs a stable
    /// snapshot should use Clone rather than keep the original.
    /// </summary>
    public class CommandsPosition : ICloneable
    {
        public int J1x;
        public int J1y;
        public int J2x;
        public int J2y;
        public int J3x;
        public int J3y;
        public int J3z;
        public int J4x;
        public int J4y;
        public bool movePressed;
        public bool compressorUpPressed;
        public bool compressorDownPressed;
        public bool prepPressed;
        public bool radPressed;
        public bool scopyPressed;
        public bool microPressed;
        public bool colMinPressed;
        public bool colMedPressed;
        public bool colMaxPressed;
        public bool centerPanelPressed;
        public bool centerTubePressed;
        public bool centerTiltingPressed;
        public bool LIHPressed;
        public bool J1_DM;
        public bool J2_DM;
        public bool J3_DM;
        public bool J4_DM;

        #region ICloneable Members
        /// <summary>
        /// Builds a new instance and copies all 27 fields one by one; every member is a value type,
        /// so the copy shares no state with the source.
        /// </summary>
        public object Clone()
        {
            return new CommandsPosition
            {
                colMaxPressed = this.colMaxPressed,
                colMedPressed = this.colMedPressed,
                colMinPressed = this.colMinPressed,
                compressorDownPressed = this.compressorDownPressed,
                compressorUpPressed = this.compressorUpPressed,
                J1_DM = this.J1_DM,
                J2_DM = this.J2_DM,
                J3_DM = this.J3_DM,
                J4_DM = this.J4_DM,
                J1x = this.J1x,
                J1y = this.J1y,
                J2x = this.J2x,
                J2y = this.J2y,
                J3x = this.J3x,
                J3y = this.J3y,
                J3z = this.J3z,
                J4x = this.J4x,
                J4y = this.J4y,
                microPressed = this.microPressed,
                movePressed = this.movePressed,
                prepPressed = this.prepPressed,
                radPressed = this.radPressed,
                scopyPressed = this.scopyPressed,
                centerPanelPressed=this.centerPanelPressed,
                centerTubePressed=this.centerTubePressed,
                centerTiltingPressed=this.centerTiltingPressed,
                LIHPressed=this.LIHPressed
            };
        }

        #endregion
        /// <summary>
        /// Compares all 27 fields of pos against this instance; pos must not be null, since the
        /// first field access on it would throw.
        /// </summary>
        public bool isTheSame(CommandsPosition pos)
        {
            // Any single differing field, such as J1x of 10 against 11, makes the whole comparison
            // false.
            if (pos.colMaxPressed != this.colMaxPressed
                || pos.colMedPressed != this.colMedPressed
                || pos.colMinPressed != this.colMinPressed
                || pos.compressorDownPressed != this.compressorDownPressed
                || pos.compressorUpPressed != this.compressorUpPressed
                || pos.J1_DM != this.J1_DM
                || pos.J2_DM != this.J2_DM
                || pos.J3_DM != this.J3_DM
                || pos.J4_DM != this.J4_DM
                || pos.J1x != this.J1x
                || pos.J1y != this.J1y
                || pos.J2x != this.J2x
                || pos.J2y != this.J2y
                || pos.J3x != this.J3x
                || pos.J3y != this.J3y
                || pos.J3z != this.J3z
                || pos.J4x != this.J4x
                || pos.J4y != this.J4y
                || pos.microPressed != this.microPressed
                || pos.movePressed != this.movePressed
                || pos.prepPressed != this.prepPressed
                || pos.radPressed != this.radPressed
                || pos.scopyPressed != this.scopyPressed
                || pos.centerPanelPressed != this.centerPanelPressed
                || pos.centerTubePressed != this.centerTubePressed
                || pos.centerTiltingPressed != this.centerTiltingPressed
                || pos.LIHPressed != this.LIHPressed)
            {
                return false;
            }
            // Only reached when every axis value and button flag matches.
            return true;
        }
    }
}
