/*
 * Picks a background brush for a DAP test indicator from four bound values. Each call refreshes
 * the reference status values from GeneratorService, parses both colour strings with
 * BrushConverter and looks up two brushes in application resources. It then matches the status
 * text against the failed, passed and testing values: a null status gives the unavailable colour,
 * failed gives the red resource, passed gives the green resource, and any other status or an
 * absent DAP gives the available colour. Any exception, such as a missing resource or unparsable
 * colour, is logged and returns null.
 */
namespace PlatinumView
{
    using System;
    using System.Windows.Data;
    using System.Windows;
    using System.Windows.Media;

    public class DapTestToBackgroundConverter : IMultiValueConverter
    {
        /// <summary>
        /// Reassigned at the start of every Convert call, so it holds the values fetched for the
        /// current conversion.
        /// </summary>
        private DAPTest dapValues;

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                this.dapValues = GeneratorService.getDAPTestValues();

                bool dapPresent = Boolean.Parse(values[0].ToString());
                string dapStatus = null;
                if (values[1] != null)
                {
                    dapStatus = values[1].ToString();
                }
                string dapUnavailableColor = values[2].ToString();
                string dapAvailableColor = values[3].ToString();

                // Both colour strings are parsed before branching, so an invalid string throws
                // even when its brush would not be chosen.
                BrushConverter bc = new BrushConverter();
                Brush brush = (Brush)bc.ConvertFrom(dapUnavailableColor);
                Brush brush1 = (Brush)bc.ConvertFrom(dapAvailableColor);
                // FindResource throws when a key is missing, which sends control to the catch and
                // returns null.
                SolidColorBrush greenColor = (SolidColorBrush)System.Windows.Application.Current.FindResource("greenColorDynamic");
                SolidColorBrush redColor = (SolidColorBrush)System.Windows.Application.Current.FindResource("redColor");
                // Stays the result when a present DAP reports a status matching none of the three
                // reference values.
                Brush color = brush1;
                if (dapPresent)
                {
                    // Status text is compared with ==, which is ordinal string equality, so a
                    // difference in case gives no match.
                    if (dapStatus == null)
                    {
                        color = brush;
                    }
                    else if (dapStatus == dapValues.failed.value)
                    {
                        color = redColor;
                    }
                    else if (dapStatus == dapValues.passed.value)
                    {
                        color = greenColor;
                       
                    }
                    else if (dapStatus == dapValues.testing.value)
                    {
                        color = brush1;
                    }
                }
                else
                {
                    color = brush1;
                }
                return color;

            }
            catch (Exception ex)
            {
                Console.WriteLine("DAPTestToBackgroundConverter : " + PlatinumTools.getEntireExceptionMessage(ex));
                return null;
            }
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

    }
}
