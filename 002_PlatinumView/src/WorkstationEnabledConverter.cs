/*
 * Enables a workstation control only when the current user owns it, the table service reports the
 * table active, and the flags allow it. values[0] is the owner and values[1] the current user,
 * followed by the enabled, manual, popup-checked and disabled flags in values[2] to values[5]. The
 * control is enabled when either enabled or manual is true, popup and disabled are false, and the
 * user owns the item. Any error gives false.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace PlatinumView
{
    public class WorkstationEnabledConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool result = false;
            try
            {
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
                TableService ts = TableService.Instance;
                // All four flags are parsed before the check, so one unparseable flag gives false
                // even when the check would fail anyway.
                bool actuallyEnabled = Boolean.Parse(values[2].ToString());
                bool actuallyManual = Boolean.Parse(values[3].ToString());
                bool popupChecked = Boolean.Parse(values[4].ToString());
                bool actuallyDisabled = Boolean.Parse(values[5].ToString());

                if (actuallyEnabled || actuallyManual)
                {
                    // isTableActive is called only after the popup and disabled checks pass,
                    // because && stops at the first false operand.
                    if (!popupChecked && !actuallyDisabled && ts.isTableActive() && me)
                    {
                        result = true;
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("WorkstationToEnabledConverter : " + PlatinumTools.getEntireExceptionMessage(e));
            }
            return result;
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
