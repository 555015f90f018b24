/*
 * Wraps one ColorAnimation that moves a SolidColorBrush's color toward a target color, with the
 * given repeat and auto-reverse settings, and re-raises the animation's Completed event as
 * AnimationCompleted with this object as the sender. Callers can start it on a brush with
 * beginAnimation or take the animation itself with getAnimation. The static helpers each return a
 * new brush, one white and one built from a fixed color string.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;


namespace PlatinumView {
    public class ErrorAnimation {
        public delegate void AnimationCompletedHandler(object sender, EventArgs e);
        public event AnimationCompletedHandler AnimationCompleted;
        private ColorAnimation myColorAnimation = new ColorAnimation();

        public ErrorAnimation(RepeatBehavior rb, bool reverse, int msSpeed, String color) {
            ColorConverter c = new ColorConverter();
            // ConvertFrom throws if the string is not a color the converter recognizes. No From is
            // set, so the animation starts from whatever color the brush currently has.
            myColorAnimation.To = (Color)c.ConvertFrom(color);
            myColorAnimation.Duration = TimeSpan.FromMilliseconds(msSpeed);
            myColorAnimation.RepeatBehavior = rb;
            myColorAnimation.AutoReverse = reverse;
            // Stop makes the brush drop back to its base color once the animation ends, instead of
            // holding the target color.
            myColorAnimation.FillBehavior = FillBehavior.Stop;            
            myColorAnimation.Completed += new EventHandler(ca_Completed);
        }


        /// <summary>
        /// Passes this wrapper as the sender rather than the animation clock, and fires nothing
        /// when no handler is attached.
        /// </summary>
        void ca_Completed(object sender, EventArgs e) {
            if (AnimationCompleted != null)
                AnimationCompleted(this, new EventArgs());
        }

        public static SolidColorBrush getWhiteBrush() {
            return new SolidColorBrush(System.Windows.Media.Colors.White);
        }

        public static SolidColorBrush getOrangeBrush() {
            ColorConverter c = new ColorConverter();
            Color clr = (Color)c.ConvertFrom("#00ffda95");
            return new SolidColorBrush(clr);
        }

        public ColorAnimation getAnimation() {
            return myColorAnimation;
        }

        public void beginAnimation(SolidColorBrush b) {           
           b.BeginAnimation(SolidColorBrush.ColorProperty, myColorAnimation);
        }

    }

}
