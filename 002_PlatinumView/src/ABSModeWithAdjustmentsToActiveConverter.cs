/*
 * Gives true only when the application is ready, a connection error is flagged, the driver flag is
 * off, and the resource's id appears in the motor error set. Any failure is logged to the console
 * and gives false, such as a missing element or a value of the wrong type. ConvertBack is not
 * supported.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;

namespace PlatinumView
{
    public class ABSModeWithAdjustmentsToActiveConverter :IMultiValueConverter
    {

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            bool result = false;

            try
            {
                StringResource resource = (StringResource)values[0];
                string id = resource.myId;

                // Flags are parsed from their text, so either a bool or a "True"/"False" string is
                // accepted; anything else throws and the result stays false.
                bool readyAppli = bool.Parse(values[1].ToString());
                HashSet<string> motorsErrors = (HashSet<string>)values[2];
                bool isErrorConnexionManger = bool.Parse(values[3].ToString());
                bool isDriverISAActive = bool.Parse(values[4].ToString());

                if (readyAppli)
                {
                    if (isErrorConnexionManger && !isDriverISAActive)
                    {
                        // Any matching entry sets the result; the loop has no early exit, so
                        // duplicates or later entries change nothing.
                        foreach (string s in motorsErrors)
                        {
                            if (s.Equals(id))
                            {
                                result = true;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("ABSModeWithAdjustmentsToActiveConverter : " + PlatinumTools.getEntireExceptionMessage(e));
            }


            return result;
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
