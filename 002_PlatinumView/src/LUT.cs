using System;

namespace PlatinumView
{
    /// <summary>
    /// Look-up table from the raw value of a joystick axis to a percentage (-100..100), built from
    /// the joysticks calibration and the raw range of the board (Synthesy 0..1023 centred on 512,
    /// Rennoto 3..240 centred on 122).
    /// Around the centre, centerDeadzone raw steps give 0. The margins are the raw steps at each
    /// end of the travel that already give the full value (right, top, clockwise: high raw values;
    /// left, bottom, anticlockwise: low raw values). In between the value is linear, and the full
    /// value is maximumPercentageJog.
    /// </summary>
    public class LUT
    {
        uint min;
        uint max;
        // tables[joystick - 1, axis - 1][raw - min]
        int[,][] tables = new int[4, 3][];

        public LUT(JoysticksCalibration cal, uint max, uint min, uint optimal)
        {
            this.min = min;
            this.max = max;
            TwoAxisJoysticksCalibration[] joysticks = { cal.J1Calibration, cal.J2Calibration, cal.J3Calibration, cal.J4Calibration };
            for (int j = 0; j < 4; j++)
            {
                TwoAxisJoysticksCalibration c = joysticks[j];
                if (c == null) continue;
                tables[j, 0] = buildTable(optimal, c.centerDeadzone, c.leftMargin, c.rightMargin, cal.maximumPercentageJog);
                tables[j, 1] = buildTable(optimal, c.centerDeadzone, c.bottomMargin, c.topMargin, cal.maximumPercentageJog);
                ThreeAxisJoysticksCalibration c3 = c as ThreeAxisJoysticksCalibration;
                if (c3 != null)
                {
                    tables[j, 2] = buildTable(optimal, c3.centerDeadzone, c3.anticlockwiseMargin, c3.clockwiseMargin, cal.maximumPercentageJog);
                }
            }
        }

        int[] buildTable(uint optimal, int deadzone, int lowMargin, int highMargin, int maxPercent)
        {
            int[] table = new int[max - min + 1];
            double highStart = (double)optimal + deadzone;
            double highFull = (double)max - highMargin;
            double lowStart = (double)optimal - deadzone;
            double lowFull = (double)min + lowMargin;
            for (uint raw = min; raw <= max; raw++)
            {
                double percent = 0;
                if (raw > highStart)
                {
                    percent = highFull > highStart ? maxPercent * (raw - highStart) / (highFull - highStart) : maxPercent;
                }
                else if (raw < lowStart)
                {
                    percent = lowFull < lowStart ? -maxPercent * (lowStart - raw) / (lowStart - lowFull) : -maxPercent;
                }
                table[raw - min] = (int)Math.Round(Math.Max(-maxPercent, Math.Min(maxPercent, percent)));
            }
            return table;
        }

        /// <summary>
        /// Percentage of a raw value of one axis (joystick 1..4, axis 1 = x, 2 = y, 3 = z);
        /// raw values outside the board range count as its ends.
        /// </summary>
        public int getPercentValue(uint raw, int joystick, int axis)
        {
            int[] table = tables[joystick - 1, axis - 1];
            if (table == null) return 0;
            uint bounded = Math.Max(min, Math.Min(max, raw));
            return table[bounded - min];
        }
    }
}
