/*
 * Maps a nullable table state to a background brush. Null is white, Automated uses the
 * greenColorDynamic resource, RemoteControlled uses the redColor resource, and every other state,
 * ScanPlan included, is white. Failures give null, and ConvertBack is not supported.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Windows.Media;

namespace PlatinumView
{
    [ValueConversion(typeof(Nullable<int>), typeof(SolidColorBrush))]
    public class TableStateToBackgroundConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // The unbox needs null or a value that unboxes to int; anything else throws, and
                // the catch returns null.
                Nullable<int> tableState = (Nullable<int>)value;
                if (!tableState.HasValue)
                    return new SolidColorBrush(Colors.White);
                else if (tableState == (int)UserMode.Automated)
                {
                    // These two brushes come from application resources; FindResource throws if a
                    // key is missing, so that case also returns null.
                    return (SolidColorBrush)Application.Current.FindResource("greenColorDynamic");
                }
                else if (tableState == (int)UserMode.RemoteControlled)
                {
                    return (SolidColorBrush)Application.Current.FindResource("redColor");
                }
                else if (tableState == (int)UserMode.ScanPlan)
                {
                    // The white cases build a new brush on each call, while the two resource cases
                    // return the shared resource brushes.
                    return new SolidColorBrush(Colors.White);
                }
                else
                    return new SolidColorBrush(Colors.White);
            }
            catch (Exception e)
            {
                Console.WriteLine("TableStateToBackgroundConverter : " + PlatinumTools.getEntireExceptionMessage(e));
                return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
