/*
 * Converts a bound object into a BitmapImage for WPF bindings by reading a resource key from it
 * and looking that key up in the application's resources. Convert picks where the key comes from
 * by the value's exact runtime type. Any failure during lookup is logged to the console and
 * returned as a null image instead of an exception. Conversion works in one direction only.
 */
namespace PlatinumView
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Media.Imaging;

    public class ObjectToSourceImageConverter : IValueConverter
    {
        #region Implementation of IValueConverter

        /// <summary>
        /// Returns null for a null value or for any type not matched below, which leaves the bound
        /// image empty.
        /// </summary>
        public object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            try
            {
                if (value != null)
                {
                    Type type = value.GetType();
                    // This compares exact types rather than using is, so types derived from these
                    // classes are not matched here.
                    if (type == typeof(StringResource) || type == typeof(StringColouredResource))
                    {
                        var asd = value as StringResource;
                        BitmapImage source = null;

                        if (asd != null)
                        {
                            string resourceId = asd.myResourceId;

                            // FindResource throws when the key is absent, and the cast throws when
                            // the resource is not a BitmapImage. The catch below turns both into a
                            // null result.
                            source = (BitmapImage)Application.Current.FindResource(resourceId);
                        }
                        return source;
                    }

                    if (type == typeof(WorkstationIDResource))
                    {
                        var asd = value as WorkstationIDResource;
                        BitmapImage source = null;

                        if (asd != null)
                        {
                            var resourceId = asd.myResourceId;

                            source = (BitmapImage)Application.Current.FindResource(resourceId);
                        }
                        return source;
                    }
                    if (type == typeof(Position))
                    {
                        var asd = value as Position;
                        BitmapImage source = null;

                        if (asd != null)
                        {
                            // Unlike the other branches, the key comes from a method call on the
                            // Position instead of a field.
                            var resourceId = asd.getPositionPath();

                            source = (BitmapImage)Application.Current.FindResource(resourceId);
                        }
                        return source;
                    }
                    return null;
                }
                return null;
            }
            catch (Exception ex)
            {
                // Logs the failure with the converter's name so the binding shows no image instead
                // of the exception escaping into the binding.
                System.Console.WriteLine("ObjectToSourceImageConverter : " + PlatinumTools.getEntireExceptionMessage(ex));
                return null;
            }
        }

        public object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            // Only source-to-target conversion is supported, so a binding that writes back to its
            // source throws here.
            throw new NotSupportedException();
        }

        #endregion Implementation of IValueConverter
    }
}
