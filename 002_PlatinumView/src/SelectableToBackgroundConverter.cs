/*
 * Picks a background for a selectable item. It returns the colour text in values[3] when the flag
 * in values[2] is true and the item's id is in the selected set in values[1]; otherwise it returns
 * the colour text in values[4]. StringResource items are matched against a set of strings and
 * WorkstationIDResource items against a set of WorkstationID. The result is a Brush or a Color,
 * depending on the type the binding asks for. Any parse or cast failure gives null.
 */
using System;
using System.Collections.Generic;
using System.Windows.Data;
using System.Windows;
using System.Windows.Media;

namespace PlatinumView
{
    public class SelectableToBackgroundConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // The flag and both colour texts are read first, so a missing value or a bad flag
                // fails even for item types that are never highlighted.
                bool enabled = Boolean.Parse(values[2].ToString());
                String colorText1 = values[3].ToString();
                String colorText2 = values[4].ToString();
                bool shouldBeHighlighted = false;
                // Items of any other type are never highlighted and get the second colour.
                if (values[0] is StringResource)
                {
                    StringResource resource = (StringResource)values[0];
                    // A set of the wrong element type fails this cast, and a null set makes the
                    // foreach throw; both end in the catch, which returns null.
                    HashSet<String> selectedItemsID = (HashSet<String>)values[1];
                    foreach (String tmp in selectedItemsID)
                    {
                        // Equals is called on the item's id, so that id type's equality decides
                        // the match; the scan stops at the first hit.
                        if (resource.myId.Equals(tmp))
                        {
                            shouldBeHighlighted = true;
                            break;
                        }
                    }
                }
                else if (values[0] is WorkstationIDResource)
                {
                    WorkstationIDResource resource = (WorkstationIDResource)values[0];
                    HashSet<WorkstationID> selectedItemsID = (HashSet<WorkstationID>)values[1];
                    foreach (WorkstationID tmp in selectedItemsID)
                    {
                        if (resource.myId.Equals(tmp))
                        {
                            shouldBeHighlighted = true;
                            break;
                        }
                    }
                }

                // For a Brush property such as Background the texts become Brushes, for a Color
                // property they become Colors, and any other target type gets null.
                if (targetType == typeof(Brush))
                {
                    BrushConverter bc = new BrushConverter();
                    // Both texts are parsed before the choice is made, so unparseable text in
                    // either one returns null even when the other colour would have been picked.
                    Brush enabledColor = (Brush)bc.ConvertFrom(colorText1);
                    Brush disabledColor = (Brush)bc.ConvertFrom(colorText2);
                    if (enabled && shouldBeHighlighted)
                        return enabledColor;
                    else
                        return disabledColor;
                }
                else if (targetType == typeof(Color))
                {
                    ColorConverter cc = new ColorConverter();
                    Color enabledColor = (Color)cc.ConvertFrom(colorText1);
                    Color disabledColor = (Color)cc.ConvertFrom(colorText2);
                    if (enabled && shouldBeHighlighted)
                        return enabledColor;
                    else
                        return disabledColor;
                }
                else
                    return null;
            }
            catch (Exception e)
            {
                Console.WriteLine("SelectableToBackgroundConverter : " + PlatinumTools.getEntireExceptionMessage(e));
                return null;
            }
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
