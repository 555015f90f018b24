using System;
using PlatinumView;
using Xunit;
using Assert = Xunit.Assert;

namespace Tests.PlatinumView
{
    /// <summary>
    /// Units of the table link: the catalogue (Units) and the conversion the pages and the table
    /// service use (PlatinumTools.ConvertToUnit), and the clamp of a value to the calibrated range.
    /// </summary>
    public class UnitsTests
    {
        [Fact]
        public void TenthsFromTheMoverConvertToDisplayUnits()
        {
            // The mover reports lengths in 0.1 mm and angles in 0.1 degree.
            Assert.Equal(1270, PlatinumTools.ConvertToUnit(new UnitValue(12700, Units.Instance._01mm), Units.Instance.mm));
            Assert.Equal(-90, PlatinumTools.ConvertToUnit(new UnitValue(-900, Units.Instance._01degrees), Units.Instance.degrees));
            Assert.Equal(127, PlatinumTools.ConvertToUnit(new UnitValue(12700, Units.Instance._01mm), Units.Instance.cm));
            Assert.Equal(25, PlatinumTools.ConvertToUnit(new UnitValue(2500, Units.Instance.ms), Units.Instance._01s));
            Assert.Equal(1.0, PlatinumTools.ConvertToUnit(new UnitValue(25.4, Units.Instance.mm), Units.Instance._in, 1));
        }

        [Fact]
        public void ConversionBetweenCategoriesIsRefused()
        {
            Assert.Throws<Exception>(() => PlatinumTools.ConvertToUnit(new UnitValue(10, Units.Instance.mm), Units.Instance.degrees));
        }

        [Fact]
        public void ValueIsClampedToTheCalibratedRangeWhateverTheUnits()
        {
            UnitValue min = new UnitValue(5200, Units.Instance._01mm);
            UnitValue max = new UnitValue(12700, Units.Instance._01mm);
            UnitValue inside = new UnitValue(100, Units.Instance.cm);

            Assert.Same(max, PlatinumTools.getCalibrationCompatibleValue(new UnitValue(1300, Units.Instance.mm), min, max));
            Assert.Same(min, PlatinumTools.getCalibrationCompatibleValue(new UnitValue(51, Units.Instance.cm), min, max));
            Assert.Same(inside, PlatinumTools.getCalibrationCompatibleValue(inside, min, max));
        }
    }
}
