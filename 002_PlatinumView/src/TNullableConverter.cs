/*
 * Edits an optional UInt16 as text. Convert shows null as an empty string and a number as its
 * digits. ConvertBack turns missing or empty text back into null, turns numeric text into the
 * value, and returns UnsetValue for text that cannot parse.
 */
using System;
using System.Windows.Data;
using System.Windows.Controls;

namespace PlatinumView
{
    [ValueConversion(typeof(Nullable<UInt16>), typeof(string))]
	public class TNullableConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // String concatenation turns null into an empty string, so a null UInt16? shows an
                // empty box and 42 shows "42".
                return "" + value;
            }
            catch (Exception e)
            {
                Console.WriteLine("TNullableConverter : " + PlatinumTools.getEntireExceptionMessage(e));
                return System.Windows.DependencyProperty.UnsetValue;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // tmp starts as null, so missing or empty text clears the property instead of
                // failing.
                Nullable<UInt16> tmp = null;
                if (value != null)
                {
                    String userWord = value.ToString();
                    // Whitespace-only text is not empty, so it reaches Parse and gives UnsetValue;
                    // surrounding spaces on digits, as in " 42 ", still parse.
                    if (!String.IsNullOrEmpty(userWord))
                    {
                        try
                        {
                            // UInt16.Parse takes 0 to 65535; text out of range or not numeric
                            // gives UnsetValue, which the binding reports as a conversion error.
                            tmp = new Nullable<UInt16>(UInt16.Parse(userWord));                            
                        }
                        catch (Exception)
                        {
                            return System.Windows.DependencyProperty.UnsetValue;
                        }
                    }
                }
                return tmp;
            }
            catch (Exception e)
            {
                Console.WriteLine("TNullableConverter : " + PlatinumTools.getEntireExceptionMessage(e));
                return null;
            }
        }
    }
}
