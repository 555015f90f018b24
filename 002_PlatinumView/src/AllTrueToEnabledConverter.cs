/*
 * Yields true only when every bound value parses as the boolean true. It is meant for enabling a
 * control from several conditions at once.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace PlatinumView
{
    public class AllTrueToEnabledConverter : IMultiValueConverter
    {

        /// <summary>
        /// An empty values array gives true. A null or non-boolean value throws, and the catch
        /// gives false.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            bool result = true;

            try
            {
                foreach (object o in values)
                {
                    bool b = bool.Parse(o.ToString());
                    // Once a false is seen the result stays false, but the loop goes on, so a
                    // later unparsable value still reaches the catch.
                    if (!b)
                    {
                        result = false;
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("AllTrueToEnabledConverter : " + PlatinumTools.getEntireExceptionMessage(e));
                result = false;
            }


            return result;
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
