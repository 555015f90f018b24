/*
 * Decides whether a control is enabled from two kinds of input. The first two values are compared
 * by their text, and a null first value counts as a match. Every value from index 2 on must parse
 * as true. An empty array, a null entry or a non-boolean flag throws, and the catch logs it and
 * returns false.
 */
using System;
using System.Linq;
using System.Globalization;
using System.Windows.Data;

namespace PlatinumView
{
    public class AllTrueToEnabledConverterWithPopupCheck : IMultiValueConverter
    {

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                bool result = false;

                // With an empty values array this index throws and the converter returns false.
                object popupFirstElement = values[0];

                if (popupFirstElement != null)
                {
                    // Compares the text of both values; a null second value throws and the result
                    // becomes false.
                    string popupInMotion = (values[0]).ToString();
                    string currentPopup = (values[1]).ToString();

                    if (popupInMotion.Equals(currentPopup))
                    {
                        result = true;
                    }
                }
                else 
                {
                    // A null first value skips the comparison entirely, so only the flags from
                    // index 2 onward decide.
                    result = true;
                }

                // Values from index 2 on are boolean flags; with only two values the comparison
                // alone decides. For example, ["A", "A", true, false] gives false.
                for (int i = 2; i < values.Count(); i++)
                 {
                    bool b = bool.Parse(values[i].ToString());

                    if (!b)
                    {
                        result = false;
                    }
                }
                
                return result;
            }
            catch (Exception e)
            {
                Console.WriteLine("AllTrueToEnabledConverterWithPopupCheck : " + PlatinumTools.getEntireExceptionMessage(e));
                // Returns false so the control stays disabled.
                return false;
            }
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
