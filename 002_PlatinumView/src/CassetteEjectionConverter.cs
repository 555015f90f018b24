/*
 * Folds seven multi-binding inputs into one boolean for the cassette eject control. The first two
 * values are compared as text to decide whether the cassette slot counts as available, and the
 * other five are parsed as booleans. Ejection is allowed only when DAP is available and no
 * exposure, earlier ejection, cassette exposure or busy state is set. Any exception is logged to
 * the console and yields false.
 */
namespace PlatinumView
{
    using System;
    using System.Globalization;
    using System.Windows.Data;
    using System.Windows;
    using System.Windows.Controls;

    public class CassetteEjectionConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            bool cassetteEject = false;
            try
            {
                bool cassetteInsertedAndAvailable = false;
                // we don't have a CassetteIn
                object cassetteKey = values[0];
                // A null key counts as available; a non-null key counts only when its ToString()
                // text equals that of values[1].
                if (cassetteKey != null) 
                {
                    string cassetteKeyString = values[0].ToString();
                    string noCassetteInString = values[1].ToString();

                    if (cassetteKeyString.Equals(noCassetteInString))
                    {
                        cassetteInsertedAndAvailable = true;
                    }
                }
                else
                {
                    cassetteInsertedAndAvailable = true;
                }
                // Boolean.Parse accepts only the text True or False, ignoring case and surrounding
                // spaces; anything else, or a null entry, throws and lands in the catch.
                bool dapAvailable = Boolean.Parse(values[2].ToString());
                bool exposureInProgress = Boolean.Parse(values[3].ToString());
                bool cassetteEjected = Boolean.Parse(values[4].ToString());
                bool cassetteExposureInProgress = Boolean.Parse(values[5].ToString());
                bool systemBusy = Boolean.Parse(values[6].ToString());

                // All six conditions must hold; for example, DAP available but systemBusy true
                // gives false.
                return (dapAvailable && !exposureInProgress && !cassetteEjected && cassetteInsertedAndAvailable && !systemBusy && !cassetteExposureInProgress);

            }
            catch (Exception ex)
            {
                Console.WriteLine("CassetteEjectionConverter : " + PlatinumTools.getEntireExceptionMessage(ex));
            }
            // Reached only when an exception was caught, so a bad or short binding leaves eject
            // disabled.
            return cassetteEject;
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
