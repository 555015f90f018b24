/*
 * Chooses between two colours for a DAP element and returns the one chosen in the form the binding
 * target asks for. For a Brush target the strings are parsed with BrushConverter, for a Color
 * target with ColorConverter, and any other target type gets null. The first colour string is
 * returned only when DAP is both present and enabled; every other combination returns the second.
 * Exceptions are logged and return null.
 */
namespace PlatinumView
{
    using System;
    using System.Windows.Data;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Media.Effects;

    public class EnabledToBackgroundConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                bool dapPresent = Boolean.Parse(values[0].ToString());
                bool dapEnabled = Boolean.Parse(values[1].ToString());
                string dapUnavailableColor = values[2].ToString();
                string dapAvailableColor = values[3].ToString();

                //Brush
                if (targetType == typeof(Brush))
                {
                    // targetType is matched exactly, so a target declared as a Brush subclass such
                    // as SolidColorBrush falls through to null.
                    BrushConverter bc = new BrushConverter();
                    Brush brush = (Brush)bc.ConvertFrom(dapUnavailableColor);
                    Brush brush1 = (Brush)bc.ConvertFrom(dapAvailableColor);

                    // Example: present true and enabled false returns the second colour.
                    if (dapPresent)
                    {
                        if (dapEnabled)
                        {
                            return brush;
                        }
                    }
                    return brush1;
                }

                // Color for effect
                if (targetType == typeof(Color))
                {
                    // Both strings are parsed before the choice, so an invalid one throws even if
                    // its colour would not be returned; the Color struct is returned boxed.
                    ColorConverter bc = new ColorConverter();
                    Color brush = (Color)bc.ConvertFrom(dapUnavailableColor);
                    Color brush1 = (Color)bc.ConvertFrom(dapAvailableColor);

                    if (dapPresent)
                    {
                        if (dapEnabled)
                        {
                            return brush;
                        }
                    }
                    return brush1;
                }

                // Reached for any target type other than Brush or Color.
                return null;

            }
            catch (Exception ex)
            {
                Console.WriteLine("EnabledToBackgroundConverter : " + PlatinumTools.getEntireExceptionMessage(ex));
                return null;
            }
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
