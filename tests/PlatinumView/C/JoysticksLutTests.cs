using JoysticksCalibration = PlatinumView.JoysticksCalibration;
using LUT = PlatinumView.LUT;
using ThreeAxisJoysticksCalibration = PlatinumView.ThreeAxisJoysticksCalibration;
using TwoAxisJoysticksCalibration = PlatinumView.TwoAxisJoysticksCalibration;
using Xunit;

namespace Tests.PlatinumView.C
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
        public void DeadZoneAroundCentreThenLinearThenFullInsideTheMargins()
        {
            var lut = new LUT(Calibration(100), 240, 3, 122);
            Assert.Equal(0, lut.getPercentValue(127, 1, 2));
            Assert.Equal(0, lut.getPercentValue(117, 1, 2));
            Assert.Equal(1, lut.getPercentValue(128, 1, 2));
            Assert.Equal(49, lut.getPercentValue(173, 1, 2)); // 46 / 93
            Assert.Equal(100, lut.getPercentValue(220, 1, 2));
            Assert.Equal(100, lut.getPercentValue(240, 1, 2));
            Assert.Equal(-100, lut.getPercentValue(23, 1, 2));
        }

        [Fact]
        public void EachSideUsesItsOwnMarginAndTheTwistAxisItsOwn()
        {
            var lut = new LUT(Calibration(100), 1023, 0, 512);
            // J4: left margin 40, right margin 0
            Assert.Equal(100, lut.getPercentValue(1023, 4, 1));
            Assert.Equal(99, lut.getPercentValue(1018, 4, 1));
            Assert.Equal(-100, lut.getPercentValue(40, 4, 1));
            // J3 twist: clockwise margin 10 (high values), anticlockwise margin 60 (low values)
            Assert.Equal(100, lut.getPercentValue(1013, 3, 3));
            Assert.Equal(-100, lut.getPercentValue(60, 3, 3));
            Assert.Equal(-99, lut.getPercentValue(64, 3, 3));
        }

        [Fact]
        public void FullJogIsTheMaximumPercentageAndRawValuesOutsideTheBoardCountAsItsEnds()
        {
            var lut = new LUT(Calibration(60), 240, 3, 122);
            Assert.Equal(60, lut.getPercentValue(240, 1, 1));
            Assert.Equal(60, lut.getPercentValue(255, 1, 1));
            Assert.Equal(-60, lut.getPercentValue(0, 1, 1));
            // J2: no dead zone, no margin: linear from the centre to the board ends
            Assert.Equal(30, lut.getPercentValue(181, 2, 1)); // 59 / 118 of 60
            Assert.Equal(60, lut.getPercentValue(240, 2, 2));
        }
    }
}
