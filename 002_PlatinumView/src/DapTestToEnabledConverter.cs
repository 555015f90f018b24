/*
 * Decides whether a DAP test control is enabled from two bound values. Each call refreshes the
 * reference status values from GeneratorService, then returns false when no DAP is present or the
 * status equals the testing value, and true otherwise. Exceptions are logged and return null
 * rather than a boolean.
 */
namespace PlatinumView
{
    using System;
    using System.Windows.Data;
    using System.Windows;

    public class DapTestToEnabledConverter : IMultiValueConverter
    {

        /// <summary>
        /// Reassigned on every Convert call before it is read.
        /// </summary>
        private DAPTest dapValues;

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                this.dapValues = GeneratorService.getDAPTestValues();

                bool dapPresent = Boolean.Parse(values[0].ToString());
                // A null status is an ordinary state and is treated as not testing.
                string dapStatus = values[1] != null ? values[1].ToString() : null;
                bool show = true;

                // Example: DAP present with a passed or null status gives true; DAP present and
                // testing gives false.
                if (dapPresent)
                {
                    if (dapStatus == dapValues.testing.value)
                    {
                        show = false;
                    }
                }
                else
                {
                    show = false;
                }

                return show;
            }
            catch (Exception ex)
            {
                Console.WriteLine("DAPTestToEnabledConverter : " + PlatinumTools.getEntireExceptionMessage(ex));
                return null;
            }
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

    }
}
