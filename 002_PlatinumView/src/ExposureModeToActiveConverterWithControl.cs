/*
 * Decides whether an exposure-mode toggle is active from five bound values: a mode name, an
 * exposure control flag, two string sets and a busy flag. The toggle is active only when control
 * is enabled, the system is not busy, the mode is in the supported set and more than one mode is
 * available. Bad casts, nulls or parse failures are logged and give false.
 */
namespace PlatinumView
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Data;
    using System.Windows;

    public class ExposureModeToActiveConverterWithControl : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
      {
          bool toggleActive = false;
          try
          {
              // Direct casts: a value of another type throws InvalidCastException, and a null set
              // passes the cast but throws at Contains or Count; both are caught.
              string exposureModeString = (string)values[0];
              bool exposureControlEnabled = Boolean.Parse(values[1].ToString());
              HashSet<string> supportedExposureModes = (HashSet < string > )values[2];
              HashSet<string> exposureModes = (HashSet<string>)values[3];
              bool systemBusy = Boolean.Parse(values[4].ToString());
                
                
                


              // Example: the supported set holds the mode but exposureModes has one entry, so the
              // toggle stays off.
              if (exposureControlEnabled && !systemBusy && supportedExposureModes.Contains(exposureModeString) && exposureModes.Count() > 1)
              {
                  toggleActive = true;
              }

          }
          catch (Exception ex)
          {
              Console.WriteLine("ExposureModeToActiveConverterWithControl : " + PlatinumTools.getEntireExceptionMessage(ex));
          }
          return toggleActive;
      }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
