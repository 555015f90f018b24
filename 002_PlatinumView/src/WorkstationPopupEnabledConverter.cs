/*
 * Enables a workstation popup control. It starts from whether the current user owns the item, with
 * values[0] the owner and values[1] the user, and then lets later checks only turn the result off.
 * The StringResource in values[2] disables the control when its id is the empty-selection id from
 * PopupDBSelector, and every value from values[3] onward must parse as true.
 */
using System;
using System.Linq;
using System.Windows.Data;
using System.Windows;

namespace PlatinumView
{
    public class WorkstationPopupEnabledConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                bool result = false;
                bool me = false;
                // A null owner counts as owned by anyone; otherwise the two values' text must
                // match exactly, case included.
                if (values[0] != null)
                {
                    String owner = values[0].ToString();
                    String current = values[1].ToString();
                    if (owner.Equals(current))
                        me = true;
                }
                else
                    me = true;
                result = me;
                // A non-StringResource value fails this cast, and a null value fails on myId; both
                // reach the catch and give false.
                StringResource workstationId = (StringResource)values[2];
                // The empty-selection placeholder disables the control even when the user owns it.
                // For example, the owner matches, the id is the placeholder and all flags are
                // true, and the result is still false.
                if (workstationId.myId.Equals(PopupDBSelector.getEmptySelectionID()))
                {
                    result = false;
                }
                // Every trailing flag must parse as true; one false disables, and one bad flag
                // gives false.
                for (int i = 3; i < values.Count(); i++)
                {
                    bool boolTemp = Boolean.Parse(values[i].ToString());
                    if (!boolTemp)
                    {
                        result = false;
                    }
                }
                return result;
            }
            catch (Exception e)
            {
                Console.WriteLine("AllTrueToEnabledConverterWithPopupCheck : " + PlatinumTools.getEntireExceptionMessage(e));
                // False on error, as WorkstationEnabledConverter gives.
                return false;
            }
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
