/*
 * Shows a selectable item only when the flag in values[2] is true and the id of the item in
 * values[0] is in the selected set in values[1]. StringResource items are matched against strings
 * and WorkstationIDResource items against WorkstationIDs. A null set and other item types give
 * Collapsed, while an exception gives null.
 */
using System;
using System.Collections.Generic;
using System.Windows.Data;
using System.Windows;

namespace PlatinumView
{
    public class SelectableToVisibleConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                if (values[0] is StringResource)
                {
                    StringResource resource = values[0] as StringResource;
                    // A set of the wrong element type throws here; the catch then returns null,
                    // not Collapsed.
                    HashSet<String> selectedItemsID = (HashSet<String>)values[1];
                    if (selectedItemsID != null)
                    {
                        // The flag is parsed only once a set is present, so a bad flag with a null
                        // set still gives Collapsed instead of reaching the catch.
                        bool enabled = Boolean.Parse(values[2].ToString());
                        bool shouldBeHighlighted = false;
                        // The loop has no break, so every entry is compared. Because the flag can
                        // only turn true, the outcome equals stopping at the first match.
                        foreach (String tmp in selectedItemsID)
                        {
                            if (resource.myId.Equals(tmp))
                            {
                                shouldBeHighlighted = true;
                            }
                        }

                        // For example, id "A" with set {"A","B"} and flag true gives Visible, and
                        // the same id with flag false gives Collapsed.
                        if (enabled && shouldBeHighlighted)
                            return Visibility.Visible;
                        else
                            return Visibility.Collapsed;
                    }
                    else
                        return Visibility.Collapsed;
                }
                else if (values[0] is WorkstationIDResource)
                {
                    WorkstationIDResource resource = values[0] as WorkstationIDResource;
                    HashSet<WorkstationID> selectedItemsID = (HashSet<WorkstationID>)values[1];
                    if (selectedItemsID != null)
                    {
                        bool enabled = Boolean.Parse(values[2].ToString());
                        bool shouldBeHighlighted = false;
                        // This loop compares every WorkstationID in the same way, with Equals
                        // called on the item's id.
                        foreach (WorkstationID tmp in selectedItemsID)
                        {
                            if (resource.myId.Equals(tmp))
                            {
                                shouldBeHighlighted = true;
                            }
                        }

                        if (enabled && shouldBeHighlighted)
                            return Visibility.Visible;
                        else
                            return Visibility.Collapsed;
                    }
                    else
                        return Visibility.Collapsed;
                }
                else
                    return Visibility.Collapsed;
            }
            catch (Exception e)
            {
                Console.WriteLine("SelectableToVisibleConverter : " + PlatinumTools.getEntireExceptionMessage(e));
                // On an error the binding gets null rather than a Visibility value, unlike the
                // Collapsed returned in every non-matching case above.
                return null;
            }
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
