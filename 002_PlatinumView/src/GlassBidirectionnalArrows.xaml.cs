/*
 * Turns presses and releases on five buttons into ten separate events, one Pushed and one Released
 * per button, all raised with the control as sender. A set of held buttons pairs each release with
 * an earlier press, so buttonsReleased can end every jog still running without raising a release
 * twice.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace PlatinumView
{
    /// <summary>
    /// Four arrows and a centre button jogging the table panel from the collimator window. Each
    /// button raises its Pushed event when pressed and its Released event when let go.
    /// </summary>
    public partial class GlassBidirectionnalArrows : UserControl
    {
        public event RoutedEventHandler upPushed;
        public event RoutedEventHandler upReleased;
        public event RoutedEventHandler downPushed;
        public event RoutedEventHandler downReleased;
        public event RoutedEventHandler leftPushed;
        public event RoutedEventHandler leftReleased;
        public event RoutedEventHandler rightPushed;
        public event RoutedEventHandler rightReleased;
        public event RoutedEventHandler centerPushed;
        public event RoutedEventHandler centerReleased;

        /// <summary>
        /// Buttons pressed and not yet released; arrowReleased raises an event only for a button
        /// found here.
        /// </summary>
        private HashSet<Button> pressedButtons = new HashSet<Button>();

        public GlassBidirectionnalArrows()
        {
            InitializeComponent();
        }

        private void raise(RoutedEventHandler handler, RoutedEventArgs e)
        {
            if (handler != null)
                handler(this, e);
        }

        private void arrowPressed(object sender, RoutedEventArgs e)
        {
            Button button = (Button)sender;
            // Pressing a button already held leaves the set unchanged but raises its Pushed event
            // again.
            pressedButtons.Add(button);
            if (button == upButton) raise(upPushed, e);
            else if (button == downButton) raise(downPushed, e);
            else if (button == leftButton) raise(leftPushed, e);
            else if (button == rightButton) raise(rightPushed, e);
            else if (button == centerButton) raise(centerPushed, e);
        }

        private void arrowReleased(object sender, RoutedEventArgs e)
        {
            Button button = (Button)sender;
            // A release with no matching press, such as the real mouse-up after buttonsReleased,
            // raises nothing.
            if (!pressedButtons.Remove(button))
                return;
            if (button == upButton) raise(upReleased, e);
            else if (button == downButton) raise(downReleased, e);
            else if (button == leftButton) raise(leftReleased, e);
            else if (button == rightButton) raise(rightReleased, e);
            else if (button == centerButton) raise(centerReleased, e);
        }

        /// <summary>
        /// Releases every button still held (the finger left the window or the control).
        /// </summary>
        public void buttonsReleased()
        {
            // Iterates over a copy because arrowReleased removes buttons from pressedButtons, and
            // changing a HashSet while enumerating it throws.
            foreach (Button button in new List<Button>(pressedButtons))
                arrowReleased(button, new RoutedEventArgs());
        }
    }
}
