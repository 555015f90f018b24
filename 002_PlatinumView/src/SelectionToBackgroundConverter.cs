/*
 * Chooses a background brush for an element by checking whether it is the current selection and
 * whether it is enabled. values[0] is the selection, values[1] and values[2] are the normal and
 * selected brushes, and values[3] is the element itself. values[4] to values[6] are optional: the
 * disabled-selected brush, the disabled brush and the enabled flag. Missing optional values mean
 * enabled, and an outer failure gives black.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Windows.Media;

namespace PlatinumView
{
    public class SelectionToBackgroundConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Black is what the binding gets when an outer step throws, for example when values[1]
            // is not a SolidColorBrush.
            SolidColorBrush result = new SolidColorBrush(Colors.Black);
            try
            {
                Object currentSelection = values[0];
                SolidColorBrush selection = (SolidColorBrush)values[1];
                SolidColorBrush selectionSelected = (SolidColorBrush)values[2];
                Object actualElement = values[3];
                SolidColorBrush disabled = null;
                SolidColorBrush disabledSelected = null;
                bool isEnabled = true;
                // With only four values the first index throws here, so both disabled brushes fall
                // back to grayColorDynamic and isEnabled stays true.
                try
                {
                    disabledSelected = (SolidColorBrush)values[4];
                    disabled = (SolidColorBrush)values[5];
                    // If this parse fails, isEnabled keeps its value of true, so the gray fallback
                    // brushes are loaded but never used.
                    isEnabled = Boolean.Parse(values[6].ToString());
                }
                catch (Exception)
                {
                    // FindResource throws if the key is missing; that exception leaves this catch
                    // for the outer one, and the result stays black.
                    disabled = (SolidColorBrush)Application.Current.FindResource("grayColorDynamic");
                    disabledSelected = (SolidColorBrush)Application.Current.FindResource("grayColorDynamic"); ;
                }
                // Equals is called on the selection, so its type decides the match, and a null
                // selection takes the unselected brush in both branches.
                if (!isEnabled)
                {
                    if (currentSelection == null)
                        result = disabled;
                    else if (currentSelection.Equals(actualElement))
                        result = disabledSelected;
                    else
                        result = disabled;
                }
                else
                {
                    if (currentSelection == null)
                        result = selection;
                    else if (currentSelection.Equals(actualElement))
                        result = selectionSelected;
                    else
                        result = selection;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("SelectionToBackgroundConverter : " + PlatinumTools.getEntireExceptionMessage(e));
            }
            return result;
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
