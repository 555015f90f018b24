/*
 * Shows a byte as hexadecimal text and parses hexadecimal text back into a byte. Convert reads the
 * value's text as a decimal byte from 0 to 255 and writes it in base 16 without padding, so 10
 * becomes "a" and 255 becomes "ff". Out-of-range, non-numeric or null input gives null in either
 * direction.
 */
using System;
using System.Windows.Data;

namespace PlatinumView
{
    [ValueConversion(typeof(Byte), typeof(String))]
	public class StringToHexaConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // The value is read through its text, so a string "200" and a numeric 200 both
                // work, while "256" overflows Byte and returns null.
                Byte myValue = System.Convert.ToByte(value.ToString());
                return System.Convert.ToString(myValue, 16);
            }
            catch (Exception e)
            {
                Console.WriteLine("StringToHexaConverter : " + PlatinumTools.getEntireExceptionMessage(e));
                return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                String tmpValue = value.ToString();
                // "ff" gives 255, and "1ff" overflows Byte. That failure returns null without
                // logging, unlike the failure in Convert.
                return System.Convert.ToByte(tmpValue, 16);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
