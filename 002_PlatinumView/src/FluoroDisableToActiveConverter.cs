/*
 * Multi-binding converter that combines four flags into one boolean. It yields true only when
 * manual mode and automatic mode are both on and the item is neither pressed nor in error. Any
 * exception is logged to the console and turns into false, so the binding always receives a
 * boolean.
 */
using System;
using System.Windows.Data;

namespace PlatinumView
{
    public class FluoroDisableToActiveConverter : IMultiValueConverter
    {
        public Object Convert(Object[] values, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            // Starts true, and every branch below can only clear it, so true survives only when
            // all conditions hold.
            bool result = true;

            try
            {
                // Inputs are read as manual mode, automatic mode, pressed, in error; any missing
                // or unparsable value makes the result false.
                bool manualFluoroMode = bool.Parse(values[0].ToString());
                bool automaticFluoroMode = bool.Parse(values[1].ToString());
                bool pressed = bool.Parse(values[2].ToString());
                bool inError = bool.Parse(values[3].ToString());
                // Example: manual true, automatic true, pressed false, error false keeps true; the
                // same values with automatic false give false.
                if (manualFluoroMode && !pressed && !inError)
                {
                    if (automaticFluoroMode == false)
                    {
                        result = false;
                    }                   
                }
                else
                {
                    result = false;
                }
            }
            catch (Exception e)
            {

                Console.WriteLine("FluoroDisableToActiveConverter : " + PlatinumTools.getEntireExceptionMessage(e));
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Converting back is not supported and always throws, so bindings must only flow toward
        /// the target.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }


       
    }
}
