/*
 * A Grid that raises its own Pressed routed event whenever the left mouse button goes down on it,
 * so handlers can be attached in XAML or code.
 */
#region

using System.Windows;
using System.Windows.Controls;

#endregion

namespace PlatinumView
{
    public class DirectEventGrid : Grid
    {
        /// <summary>
        /// With direct routing, Pressed is delivered only to this grid and is never bubbled or
        /// tunnelled to its ancestors.
        /// </summary>
        public static readonly RoutedEvent PressedEvent =
            EventManager.RegisterRoutedEvent("Pressed", RoutingStrategy.Direct, typeof(RoutedEventHandler),
                                             typeof(DirectEventGrid));

        public event RoutedEventHandler Pressed
        {
            add { AddHandler(PressedEvent, value); }
            remove { RemoveHandler(PressedEvent, value); }
        }

        private void RaisePressedEvent()
        {
            var newEventArgs =
                new RoutedEventArgs(PressedEvent);
            RaiseEvent(newEventArgs);
        }

        protected override void OnMouseLeftButtonDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            RaisePressedEvent();
        }
    }
}
