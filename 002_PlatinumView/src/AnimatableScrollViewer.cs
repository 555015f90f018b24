using System.Windows;
using System.Windows.Controls;

namespace PlatinumView
{
    /// <summary>
    /// ScrollViewer whose offsets can be animated: HorizontalOffset and VerticalOffset are
    /// read-only, so a storyboard animates these two properties and their change callbacks scroll.
    /// </summary>
    public class AnimatableScrollViewer : ScrollViewer
    {
        public static readonly DependencyProperty CurrentHorizontalOffsetProperty =
            DependencyProperty.Register("CurrentHorizontalOffset", typeof(double), typeof(AnimatableScrollViewer),
                new PropertyMetadata(0.0, (d, e) => ((AnimatableScrollViewer)d).ScrollToHorizontalOffset((double)e.NewValue)));

        public static readonly DependencyProperty CurrentVerticalOffsetProperty =
            DependencyProperty.Register("CurrentVerticalOffset", typeof(double), typeof(AnimatableScrollViewer),
                new PropertyMetadata(0.0, (d, e) => ((AnimatableScrollViewer)d).ScrollToVerticalOffset((double)e.NewValue)));
    }
}
