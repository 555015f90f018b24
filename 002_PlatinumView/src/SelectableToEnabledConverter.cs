/*
 * Decides whether a selectable item is enabled. The result is true only when the flag in values[2]
 * parses as true and the id of the item in values[0] is found in the set in values[1].
 * StringResource ids are compared with a set of strings and WorkstationIDResource ids with a set
 * of WorkstationID. A null set or another item type counts as unselected, and errors also give
 * false.
 */
using System;
using System.Collections.Generic;
using System.Windows.Data;
using System.Windows;

namespace PlatinumView
{
    public class SelectableToEnabledConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // Parsed before the type checks, so a bad flag returns false even when the item
                // type is one of the unknown kinds.
                bool enabled = Boolean.Parse(values[2].ToString());
                bool shouldBeHighlighted = false;
                // An item of any other type skips both branches, so it stays unhighlighted and the
                // result is false.
                if (values[0] is StringResource)
                {
                    StringResource resource = values[0] as StringResource;
                    // A set whose element type does not match this cast throws, and the catch
                    // returns false.
                    HashSet<String> selectedItemsID = (HashSet<String>)values[1];
                    // This null check lets an unbound or empty selection give false directly
                    // instead of going through the catch.
                    if (selectedItemsID != null)
                    {
                        foreach (String tmp in selectedItemsID)
                        {
                            // Equals runs on the item's id, so that id type's equality decides the
                            // match; the loop ends at the first hit.
                            if (resource.myId.Equals(tmp))
                            {
                                shouldBeHighlighted = true;
                                break;
                            }
                        }
                    }
                }
                else if (values[0] is WorkstationIDResource)
                {
                    WorkstationIDResource resource = values[0] as WorkstationIDResource;
                    HashSet<WorkstationID> selectedItemsID = (HashSet<WorkstationID>)values[1];
                    if (selectedItemsID != null)
                    {
                        foreach (WorkstationID tmp in selectedItemsID)
                        {
                            if (resource.myId.Equals(tmp))
                            {
                                shouldBeHighlighted = true;
                                break;
                            }
                        }
                    }
                }

                // Both conditions are needed: a selected item with a false flag gives false, and
                // so does an enabled item that is not in the set.
                if (enabled && shouldBeHighlighted)
                    return true;
                else
                    return false;
            }
            catch (Exception e)
            {
                Console.WriteLine("SelectableToEnabledConverter : " + PlatinumTools.getEntireExceptionMessage(e));
                // False on error, so the item stays disabled.
                return false;
            }
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
