/*
 * Press-and-hold button. A press while not checked shows the progress visuals, animates
 * progressLine along the frozen toFreeze path for ActivationTime milliseconds and starts a
 * one-shot timer with the same interval. If the timer elapses first, the visuals are hidden and
 * ButtonActivated is raised through the Dispatcher. If the mouse is released or leaves the control
 * first, security runs: it hides the visuals and, while the timer is still enabled, stops it and
 * removes the animation.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using System.Timers;
using System.Windows.Media.Animation;

namespace PlatinumView
{
    public partial class TempoButton : UserControl
    {
        /// <summary>
        /// Parameterless delegate type that wraps the anonymous blocks handed to
        /// Dispatcher.BeginInvoke, which needs a concrete delegate type.
        /// </summary>
        private delegate void Refresh();
        /// <summary>
        /// Hold time in milliseconds, used as both the animation duration and the timer interval;
        /// ushort limits it to 0 to 65535, and the default is 100.
        /// </summary>
        public static readonly DependencyProperty ActivationTimeProperty =
            DependencyProperty.Register("ActivationTime", typeof(ushort), typeof(TempoButton), new UIPropertyMetadata(Convert.ToUInt16(100)));
        
        public static readonly DependencyProperty ButtonContentProperty =
            DependencyProperty.Register("ButtonContent", typeof(object), typeof(TempoButton));

        /// <summary>
        /// Registered without metadata, so it starts null, which buttonPressed treats as unchecked.
        /// </summary>
        public static readonly DependencyProperty IsCheckedProperty =
            DependencyProperty.Register("IsChecked", typeof(bool?), typeof(TempoButton));
        
        #region Evenements et bindings
        public event RoutedEventHandler ButtonActivated;
        public event PropertyChangedEventHandler PropertyChanged;
        
        
        private void onPropertyChanged(string name)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(name));
        }
        
        public ushort ActivationTime
        {
            set
            {
                SetValue(ActivationTimeProperty, value);
                onPropertyChanged("ActivationTime");
            }
            get
            {
                return (ushort)GetValue(ActivationTimeProperty);
            }
        }
        public object ButtonContent
        {
            set
            {
                SetValue(ButtonContentProperty, value);
                onPropertyChanged("ButtonContent");
            }
            get
            {
                return GetValue(ButtonContentProperty);
            }
        }
        public bool? IsChecked
        {
            set
            {
                SetValue(IsCheckedProperty, value);
                onPropertyChanged("IsChecked");
            }
            get
            {
                return (bool?)GetValue(IsCheckedProperty);
            }
        }
        #endregion
        
        //Déclarations
        private PlatinumTimer checkTimer = new PlatinumTimer();
        /// <summary>
        /// Null until the first press; security only touches it while the timer is enabled, and
        /// only a press enables the timer, after it has set this field.
        /// </summary>
        private Storyboard pathAnimationStoryboard;
        
        #region Constructeur de TempoButton
        /// <summary>
        /// Constructeur de TempoButton
        /// </summary>
        public TempoButton()
        {
            //Initialisation des composants
            InitializeComponent();
            
            //Freeze des composants pour optimiser le GPU usage
            toFreeze.Freeze();
            
            //Evénements associés
            checkTimer.AutoReset = false;
            // With AutoReset turned off above, each press yields at most one Elapsed call instead
            // of a repeating one.
            checkTimer.Elapsed += new ElapsedEventHandler(checkTimerElapsed);
        }
        #endregion
        
        
        #region Evenements de souris
        private void buttonPressed(object sender, MouseButtonEventArgs e)
        {
            // Marking the press handled keeps it from bubbling up to parent elements.
            e.Handled = true;
            // Convert.ToBoolean maps null to false, so a null IsChecked still allows the hold,
            // while true disables it.
            if (!Convert.ToBoolean(IsChecked))
            {
                // Stopping a running timer first lets a new press restart the countdown from zero.
                if (checkTimer.Enabled)
                    checkTimer.Stop();
                fond.Visibility = Visibility.Visible;
                avancee.Visibility = Visibility.Visible;
                PointAnimationUsingPath anim = new PointAnimationUsingPath();
                anim.PathGeometry = toFreeze;
                anim.Duration = TimeSpan.FromMilliseconds(ActivationTime);
                Storyboard.SetTargetName(anim, "progressLine");
                Storyboard.SetTargetProperty(anim, new PropertyPath(LineSegment.PointProperty));
                pathAnimationStoryboard = new Storyboard();
                pathAnimationStoryboard.Children.Add(anim);
                // Passing true makes the storyboard controllable, which security needs to Stop and
                // Remove it later. The target name progressLine is looked up in this control's
                // name scope.
                pathAnimationStoryboard.Begin(this, true); 
                // Example: with ActivationTime 1500, the line reaches the end of the path after
                // 1.5 s, just as the timer elapses; a release at 1 s stops both, and
                // ButtonActivated is not raised.
                checkTimer.Interval = ActivationTime;
                checkTimer.Start();	
            }
        }
        private void checkTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // The Elapsed work is marshalled onto the Dispatcher so the Visibility changes and the
            // ButtonActivated handlers run on the control's thread.
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Refresh(
                                delegate
                                {
                                        fond.Visibility = Visibility.Hidden;
                                        avancee.Visibility = Visibility.Hidden;
                                        if (ButtonActivated != null)
                                            ButtonActivated(this, new RoutedEventArgs());
                                }));
        }
        private void buttonReleased(object sender, MouseButtonEventArgs e)
        {
            // Send is the highest dispatcher priority, so this cancellation is queued ahead of
            // work waiting at Normal priority.
            Dispatcher.BeginInvoke(DispatcherPriority.Send, new Refresh(
                                delegate
                                {
                                    security();
                                }));
        }
        private void mouseLeaved(object sender, MouseEventArgs e)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Send, new Refresh(
                                delegate
                                {
                                    security();
                                }));
        }
        private void security()
        {
            fond.Visibility = Visibility.Hidden;
            avancee.Visibility = Visibility.Hidden;
            // Stopping and removing happen only while the timer is enabled; Remove clears the
            // storyboard's animated value from progressLine.
            if (checkTimer.Enabled)
            {
                checkTimer.Stop();
                    pathAnimationStoryboard.Stop(this);
                    pathAnimationStoryboard.Remove(this);
            }
        }
        #endregion
    }
}
