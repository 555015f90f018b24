/*
 * Shows the cuts area only for one imager type: the bound nullable integer is compared with
 * PlatinumIDs.PlatinumImagers.drfCRCassettes, giving Visible on a match and Collapsed otherwise,
 * including for null.
 */
namespace PlatinumView
{
    using System;
    using System.Windows.Data;
    using System.Windows;

    [ValueConversionAttribute(typeof(int?), typeof(Visibility))] 
    public class ImagerToCutsVisibility : IValueConverter  
    { 
        public object Convert(object value, Type targetType, 
              object parameter, System.Globalization.CultureInfo culture) 
        { 
            try
            {
                Visibility visibility = Visibility.Collapsed;
                // Unboxing throws for a boxed value of another type, such as a ushort or long, and
                // the catch then returns null instead of a Visibility.
                int? imagerType = (int?)value;
                if (imagerType.HasValue)
                {
                    // HasValue was already checked, so the default(int) fallback is never taken.
                    int iT = imagerType ?? default(int);
                    if (iT == PlatinumIDs.PlatinumImagers.drfCRCassettes)
                    {
                        visibility = Visibility.Visible;
                    }
                }

                return visibility;

            }
            catch (Exception ex)
            {
                Console.WriteLine("ImagerToCutsVisibility : " + PlatinumTools.getEntireExceptionMessage(ex));
                return null;
            }
        } 

        public object ConvertBack(object value, Type targetType, 
            object parameter, System.Globalization.CultureInfo culture) 
        { 
            throw new NotImplementedException(); 
        } 
    } 
}
