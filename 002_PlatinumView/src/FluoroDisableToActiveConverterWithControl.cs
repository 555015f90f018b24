/*
 * Decides whether a fluoro control is active from four bound values. It starts from true and
 * clears the flag when DAP is unavailable, when DAP does not support fluoro, when the system is
 * busy, or when the exposure mode set is null or has at most one entry. Exceptions are logged and
 * also clear the flag.
 */
namespace PlatinumView
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Data;
    using System.Windows;

    public class FluoroDisableToActiveConverterWithControl : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool active = true;
            try
            {
                bool dapAvailable = Boolean.Parse(values[0].ToString());
                bool dapSupportsFluoro = Boolean.Parse(values[1].ToString());
                // A null set passes the cast and is handled by the null check below; a value of
                // another type throws.
                HashSet<string> exposureModes = (HashSet<string>)values[2];
                bool systemBusy = Boolean.Parse(values[3].ToString());

                if (dapAvailable)
                {
                    // Checked before the mode set, so a busy system gives false whatever the set
                    // holds.
                    if (!dapSupportsFluoro || systemBusy)
                    {
                        active = false;
                    }
                    else if (exposureModes == null || exposureModes.Count() <= 1)
                    {
                       // Example: two modes, DAP available, fluoro supported and not busy leave
                       // the result true; one mode clears it.
                       active = false;
                    }
                    
                }
                else
                {
                    active = false;
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine("FluoroDisableToActiveConverterWithControl : " + PlatinumTools.getEntireExceptionMessage(ex));
                active = false;
            }
            // Starts as true, but a parse failure or bad cast leaves the control inactive.
            return active;
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
