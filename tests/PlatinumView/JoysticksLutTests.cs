using JoysticksCalibration = PlatinumView.JoysticksCalibration;
using LUT = PlatinumView.LUT;
using ThreeAxisJoysticksCalibration = PlatinumView.ThreeAxisJoysticksCalibration;
using TwoAxisJoysticksCalibration = PlatinumView.TwoAxisJoysticksCalibration;
using Xunit;

namespace Tests.PlatinumView
{
    // Joystick calibration to percent through the LUT (Joysticks.buildLUT ranges: Rennoto 3..240 centred on 122,
    // Synthesy 0..1023 centred on 512).
    public class JoysticksLutTests
    {
        static TwoAxisJoysticksCalibration Two(ushort dead, ushort left, ushort right, ushort top, ushort bottom)
        {
            return new TwoAxisJoysticksCalibration { centerDeadzone = dead, leftMargin = left, rightMargin = right, topMargin = top, bottomMargin = bottom };
        }

        static JoysticksCalibration Calibration(ushort maxPercent)
        {
            return new JoysticksCalibration
            {
                J1Calibration = Two(5, 20, 20, 20, 20),
                J2Calibration = Two(0, 0, 0, 0, 0),
                J3Calibration = new ThreeAxisJoysticksCalibration { centerDeadzone = 5, leftMargin = 20, rightMargin = 20, topMargin = 20, bottomMargin = 20, clockwiseMargin = 10, anticlockwiseMargin = 60 },
                J4Calibration = Two(5, 40, 0, 20, 20),
                maximumPercentageJog = maxPercent
            };
        }

        [Fact]
        public void DeadZoneAroundCentreThenLinearThenTheMaximumPercentageInsideEachSidesMargin()
        {
            var lut = new LUT(Calibration(60), 240, 3, 122);
            // J1: dead zone 5, margins 20
            Assert.Equal(0, lut.getPercentValue(127, 1, 2));
            Assert.Equal(0, lut.getPercentValue(117, 1, 2));
            Assert.Equal(30, lut.getPercentValue(173, 1, 2)); // 46 / 93 of 60
            Assert.Equal(60, lut.getPercentValue(220, 1, 2));
            Assert.Equal(-60, lut.getPercentValue(23, 1, 2));
            // raw values outside the board count as its ends
            Assert.Equal(60, lut.getPercentValue(255, 1, 1));
            // J4: left margin 40 (low values), right margin 0 (high values)
            Assert.Equal(59, lut.getPercentValue(239, 4, 1));
            Assert.Equal(-60, lut.getPercentValue(43, 4, 1));
            // J3 twist: clockwise margin 10 (high values), anticlockwise margin 60 (low values)
            Assert.Equal(60, lut.getPercentValue(230, 3, 3));
            Assert.Equal(-59, lut.getPercentValue(64, 3, 3));
        }
    }
}
