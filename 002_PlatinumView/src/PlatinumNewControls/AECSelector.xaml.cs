using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Shapes;


namespace PlatinumView {
    /// <summary>
    /// AECSelector
    /// </summary>
    public partial class AECSelector : System.Windows.Controls.UserControl, System.ComponentModel.INotifyPropertyChanged {
        
        

        /// <summary>
        /// Only the property setters below raise this event. A value that reaches a dependency
        /// property through a binding, a style or a resource reference skips the setter, so no
        /// PropertyChanged is raised for it.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// These are registered without metadata, so there is no change callback and no explicit
        /// default. postMAS starts at 0.0, the three selection flags at false and the colours at
        /// default(Color) until the constructor sets them.
        /// </summary>
        public static readonly System.Windows.DependencyProperty postMASProperty = System.Windows.DependencyProperty.Register("postMAS", typeof(double), typeof(AECSelector));

        public static readonly System.Windows.DependencyProperty LeftAECSelectedProperty = System.Windows.DependencyProperty.Register("LeftAECSelected", typeof(bool), typeof(AECSelector));

        public static readonly System.Windows.DependencyProperty RightAECSelectedProperty = System.Windows.DependencyProperty.Register("RightAECSelected", typeof(bool), typeof(AECSelector));

        public static readonly System.Windows.DependencyProperty CenterAECSelectedProperty = System.Windows.DependencyProperty.Register("CenterAECSelected", typeof(bool), typeof(AECSelector));

        public static readonly System.Windows.DependencyProperty ActiveBackgroundColorProperty = System.Windows.DependencyProperty.Register("ActiveBackgroundColor", typeof(System.Windows.Media.Color), typeof(AECSelector));

        public static readonly System.Windows.DependencyProperty InactiveBackgroundColorProperty = System.Windows.DependencyProperty.Register("InactiveBackgroundColor", typeof(System.Windows.Media.Color), typeof(AECSelector));

        public static readonly System.Windows.DependencyProperty ActiveAECButtonsColorProperty = System.Windows.DependencyProperty.Register("ActiveAECButtonsColor", typeof(System.Windows.Media.Color), typeof(AECSelector));

        public static readonly System.Windows.DependencyProperty ActiveAECButtonsStrokeColorProperty = System.Windows.DependencyProperty.Register("ActiveAECButtonsStrokeColor", typeof(System.Windows.Media.Color), typeof(AECSelector));

        public static readonly System.Windows.DependencyProperty ActiveToggledAECButtonsColorProperty = System.Windows.DependencyProperty.Register("ActiveToggledAECButtonsColor", typeof(System.Windows.Media.Color), typeof(AECSelector));

        public static readonly System.Windows.DependencyProperty InactiveAECButtonsColorProperty = System.Windows.DependencyProperty.Register("InactiveAECButtonsColor", typeof(System.Windows.Media.Color), typeof(AECSelector));

        public static readonly System.Windows.DependencyProperty InactiveAECButtonsStrokeColorProperty = System.Windows.DependencyProperty.Register("InactiveAECButtonsStrokeColor", typeof(System.Windows.Media.Color), typeof(AECSelector));

        public static readonly System.Windows.DependencyProperty InactiveToggledAECButtonsColorProperty = System.Windows.DependencyProperty.Register("InactiveToggledAECButtonsColor", typeof(System.Windows.Media.Color), typeof(AECSelector));

        public event System.Windows.RoutedEventHandler AECFieldsChanged;

        /// <summary>
        /// The handler is copied to a local so that an unsubscribe between the null check and the
        /// call cannot leave a null delegate to invoke.
        /// </summary>
        private void onPropertyChanged(string name) {
            System.ComponentModel.PropertyChangedEventHandler handler = this.PropertyChanged;
            if ((handler != null)) {
                handler(this, new System.ComponentModel.PropertyChangedEventArgs(name));
            }
        }

        public double postMAS {
            get {
                return ((double)(this.GetValue(AECSelector.postMASProperty)));
            }
            // Every assignment raises PropertyChanged, even when the new value equals the old one.
            set {
                this.SetValue(AECSelector.postMASProperty, value);
                this.onPropertyChanged("postMAS");
            }
        }

        public bool LeftAECSelected {
            get {
                return ((bool)(this.GetValue(AECSelector.LeftAECSelectedProperty)));
            }
            set {
                this.SetValue(AECSelector.LeftAECSelectedProperty, value);
                this.onPropertyChanged("LeftAECSelected");
            }
        }

        public bool RightAECSelected {
            get {
                return ((bool)(this.GetValue(AECSelector.RightAECSelectedProperty)));
            }
            set {
                this.SetValue(AECSelector.RightAECSelectedProperty, value);
                this.onPropertyChanged("RightAECSelected");
            }
        }

        public bool CenterAECSelected {
            get {
                return ((bool)(this.GetValue(AECSelector.CenterAECSelectedProperty)));
            }
            set {
                this.SetValue(AECSelector.CenterAECSelectedProperty, value);
                this.onPropertyChanged("CenterAECSelected");
            }
        }

        public System.Windows.Media.Color ActiveBackgroundColor {
            get {
                return ((System.Windows.Media.Color)(this.GetValue(AECSelector.ActiveBackgroundColorProperty)));
            }
            set {
                this.SetValue(AECSelector.ActiveBackgroundColorProperty, value);
                this.onPropertyChanged("ActiveBackgroundColor");
            }
        }

        public System.Windows.Media.Color InactiveBackgroundColor {
            get {
                return ((System.Windows.Media.Color)(this.GetValue(AECSelector.InactiveBackgroundColorProperty)));
            }
            set {
                this.SetValue(AECSelector.InactiveBackgroundColorProperty, value);
                this.onPropertyChanged("InactiveBackgroundColor");
            }
        }

        public System.Windows.Media.Color ActiveAECButtonsColor {
            get {
                return ((System.Windows.Media.Color)(this.GetValue(AECSelector.ActiveAECButtonsColorProperty)));
            }
            set {
                this.SetValue(AECSelector.ActiveAECButtonsColorProperty, value);
                this.onPropertyChanged("ActiveAECButtonsColor");
            }
        }

        public System.Windows.Media.Color ActiveAECButtonsStrokeColor {
            get {
                return ((System.Windows.Media.Color)(this.GetValue(AECSelector.ActiveAECButtonsStrokeColorProperty)));
            }
            set {
                this.SetValue(AECSelector.ActiveAECButtonsStrokeColorProperty, value);
                this.onPropertyChanged("ActiveAECButtonsStrokeColor");
            }
        }

        public System.Windows.Media.Color ActiveToggledAECButtonsColor {
            get {
                return ((System.Windows.Media.Color)(this.GetValue(AECSelector.ActiveToggledAECButtonsColorProperty)));
            }
            set {
                this.SetValue(AECSelector.ActiveToggledAECButtonsColorProperty, value);
                this.onPropertyChanged("ActiveToggledAECButtonsColor");
            }
        }

        public System.Windows.Media.Color InactiveAECButtonsColor {
            get {
                return ((System.Windows.Media.Color)(this.GetValue(AECSelector.InactiveAECButtonsColorProperty)));
            }
            set {
                this.SetValue(AECSelector.InactiveAECButtonsColorProperty, value);
                this.onPropertyChanged("InactiveAECButtonsColor");
            }
        }

        public System.Windows.Media.Color InactiveAECButtonsStrokeColor {
            get {
                return ((System.Windows.Media.Color)(this.GetValue(AECSelector.InactiveAECButtonsStrokeColorProperty)));
            }
            set {
                this.SetValue(AECSelector.InactiveAECButtonsStrokeColorProperty, value);
                this.onPropertyChanged("InactiveAECButtonsStrokeColor");
            }
        }

        public System.Windows.Media.Color InactiveToggledAECButtonsColor {
            get {
                return ((System.Windows.Media.Color)(this.GetValue(AECSelector.InactiveToggledAECButtonsColorProperty)));
            }
            set {
                this.SetValue(AECSelector.InactiveToggledAECButtonsColorProperty, value);
                this.onPropertyChanged("InactiveToggledAECButtonsColor");
            }
        }

        /// <summary>
        /// The colours are set after InitializeComponent as local values. They therefore replace
        /// any value from the control's own XAML or from styles. Attributes set where the control
        /// is used are applied after the constructor and win.
        /// </summary>
        public AECSelector() {
            this.InitializeComponent();
            System.Windows.Media.ColorConverter converter = new System.Windows.Media.ColorConverter();
            // ColorConverter reads eight hex digits as #AARRGGBB, so the first pair of each string
            // is the alpha channel.
            this.ActiveAECButtonsStrokeColor = ((System.Windows.Media.Color)(converter.ConvertFrom("#194800FF")));
            this.ActiveAECButtonsColor = ((System.Windows.Media.Color)(converter.ConvertFrom("#EEFBE8FF")));
            // The active background follows the "AECBackground" resource and changes with it. It
            // is set without the setter, so neither this nor later resource changes raise
            // PropertyChanged. If no such resource is found, the property keeps its default.
            this.SetResourceReference(AECSelector.ActiveBackgroundColorProperty, "AECBackground");
            this.ActiveToggledAECButtonsColor = ((System.Windows.Media.Color)(converter.ConvertFrom("#EEFFBE55")));
            // The four inactive colours share one value, so in the inactive state the background,
            // strokes, buttons and toggled buttons look alike.
            this.InactiveBackgroundColor = ((System.Windows.Media.Color)(converter.ConvertFrom("#ffdbdbdb")));
            this.InactiveAECButtonsStrokeColor = ((System.Windows.Media.Color)(converter.ConvertFrom("#ffdbdbdb")));
            this.InactiveAECButtonsColor = ((System.Windows.Media.Color)(converter.ConvertFrom("#ffdbdbdb")));
            this.InactiveToggledAECButtonsColor = ((System.Windows.Media.Color)(converter.ConvertFrom("#ffdbdbdb")));
            // This puts the control behind siblings that keep the default ZIndex of 0 in the same
            // panel.
            this.SetValue(Canvas.ZIndexProperty, -1);
        }

        /// <summary>
        /// Reports the requested selection: the clicked side flipped and the other two as they are.
        /// The Selected properties are not changed here and a listener has to set them, so with no
        /// listener a click changes nothing.
        /// </summary>
        private void AECSelectionChanged(object sender, System.Windows.Input.MouseEventArgs e) {
            // Marking the event handled stops it from bubbling to parent elements.
            e.Handled = true;
            System.Windows.Controls.Primitives.ToggleButton caller = sender as ToggleButton;
            string name = caller.Name;
            if ((this.AECFieldsChanged != null)) {
                // The sender's Name is compared exactly and case-sensitively. A sender with any
                // other name raises no event, so renaming a button makes its clicks do nothing.
                if (name.Equals("leftAECButton")) {
                    this.AECFieldsChanged(this, new AECEventArgs(!this.LeftAECSelected, this.CenterAECSelected, this.RightAECSelected));
                }
                else {
                    if (name.Equals("rightAECButton")) {
                        this.AECFieldsChanged(this, new AECEventArgs(this.LeftAECSelected, this.CenterAECSelected, !this.RightAECSelected));
                    }
                    else {
                        if (name.Equals("centerAECButton")) {
                            this.AECFieldsChanged(this, new AECEventArgs(this.LeftAECSelected, !this.CenterAECSelected, this.RightAECSelected));
                        }
                    }
                }
            }
        }
    }
}
