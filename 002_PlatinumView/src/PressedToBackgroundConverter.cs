/*
 * Maps a nullable pressed flag to a background brush. Null gives white, true gives orange, and
 * false gives the application's "glassButtonActiveColor" resource. Errors are logged to the
 * console and produce null.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows;

namespace PlatinumView
{
    [ValueConversion(typeof(Nullable< bool>), typeof(SolidColorBrush))]
    public class PressedToBackgroundConverter : IValueConverter
    {
        public Object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            SolidColorBrush result;
            try
            {
                // A null value becomes an empty Nullable and goes white; a value of another type
                // fails the cast and is caught below.
                Nullable<bool> data = (Nullable<bool>)value;
                if (!data.HasValue)
                {
                    result = new SolidColorBrush(Colors.White);
                }
                else
                {
                    if (data == true && data.HasValue == true)
                    {
                        // White and orange brushes are created anew on every call, whereas the
                        // false case returns the shared resource brush.
                        result = new SolidColorBrush(Colors.Orange);
                    }
                    else
                    {
                        // A missing key or a resource that is not a SolidColorBrush throws here
                        // and ends in the catch.
                        result = (SolidColorBrush)Application.Current.FindResource("glassButtonActiveColor");
                    }
                }



                return result;
            }
            catch (Exception e)
            {
                Console.WriteLine("PressedToBackgroundConverter : " + PlatinumTools.getEntireExceptionMessage(e));
                return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
