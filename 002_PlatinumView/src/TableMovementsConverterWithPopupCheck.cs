/*
 * Allows a table movement only when the current user owns the item, the flag in values[2] is true
 * and the popup flag in values[3] is false. values[0] is the owner and values[1] is the current
 * user; a null owner counts as owned by anyone.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace PlatinumView
{
    public class TableMovementsConverterWithPopupCheck : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Errors give false, so a bad binding leaves the control disabled.
            bool result = false;
            try
            {
                bool me = false;
                // The two values' text must match exactly, case included. A null owner skips the
                // comparison, so values[1] may then be null as well.
                if (values[0] != null)
                {
                    String owner = values[0].ToString();
                    String current = values[1].ToString();
                    if (owner.Equals(current))
                        me = true;
                }
                else
                    me = true;
                bool enabled = Boolean.Parse(values[2].ToString());
                bool popupChecked = Boolean.Parse(values[3].ToString());
                // For example, owner "A", current "A", enabled true and popup false give true; a
                // checked popup alone turns the result false.
                return enabled && me && !popupChecked;
            }
            catch (Exception e)
            {
                Console.WriteLine("TableMovementsConverterWithPopupCheck : " + PlatinumTools.getEntireExceptionMessage(e));
            }
            return result;
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
