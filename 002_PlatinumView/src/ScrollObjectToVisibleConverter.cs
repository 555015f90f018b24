/*
 * Shows only the ScrollObjects whose myStackIndex falls inside the scrolled window, where
 * values[0] is the scroll offset and values[1] is the visible count. As a side effect, it records
 * the outcome in the item's isVisible.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace PlatinumView
{
	public class ScrollObjectToVisibleConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Visibility result = Visibility.Visible;
            try
            {
                // The casts need a boxed uint, a boxed int and a ScrollObject; anything else
                // throws, and the catch leaves the result Visible.
                uint ScrollOffset = (uint)values[0];//number of items that have been left out at the beginning
                int visibleTrack = (int)values[1];//number of visible items
                ScrollObject dataContext = (ScrollObject)values[2];
                // With ScrollOffset 2 and visibleTrack 5, the window is indexes 2 to 6, so index 1
                // or 7 is collapsed. The int plus uint sum is computed as long, so a zero count
                // with a zero offset gives -1 rather than wrapping.
                if (dataContext.myStackIndex < ScrollOffset || dataContext.myStackIndex > visibleTrack + ScrollOffset - 1)
                {
                    dataContext.isVisible = false;
                    result = Visibility.Collapsed;
                }
                else
                    dataContext.isVisible = true;
            }
            catch (Exception e)
            {
                Console.WriteLine("ScrollObjectToVisibleConverter : " + PlatinumTools.getEntireExceptionMessage(e));
            }
            return result;
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
