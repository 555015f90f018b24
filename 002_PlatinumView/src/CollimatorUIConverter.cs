/*
 * Decides whether collimator controls are enabled from three or five bound booleans. The first
 * three are always read and the last two are optional, so a three-value binding keeps exposure
 * control enabled and regeneration off. Any parse failure is logged and gives false.
 */
namespace PlatinumView
{
    using System;
    using System.Linq;
    using System.Globalization;
    using System.Windows.Data;
    using System.Windows;
    using System.Windows.Controls;

    public class CollimatorUIConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            bool enableUI = false;
            try
            {
                bool dapAvailable = Boolean.Parse(values[0].ToString());
                bool exposureInProgress = Boolean.Parse(values[1].ToString());
                bool systemBusy = Boolean.Parse(values[2].ToString());

                bool exposureControlEnabled = true;
                bool regeneratingNow = false;
                // With exactly three values the defaults above stand; with four, values[3] is
                // ignored, because the optional entries are read only as a pair.
                if(values.Count() >= 5)
                {
                    exposureControlEnabled = Boolean.Parse(values[3].ToString());
                    regeneratingNow = Boolean.Parse(values[4].ToString());
                }

                // Example: true, false, false with no optional values gives true; adding false,
                // false as values[3] and values[4] gives false.
                return (dapAvailable && !exposureInProgress && !systemBusy && exposureControlEnabled != false && !regeneratingNow);

            }
            catch (Exception ex)
            {
                Console.WriteLine("CollimatorUIConverter : " + PlatinumTools.getEntireExceptionMessage(ex));
            }
            // Reached only after an exception, so a parse failure leaves the UI disabled.
            return enableUI;
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
