/*
 * Backs a WPF settings page where nine machine motions are each assigned a joystick axis through a
 * combo box. The same page holds boolean inversion and exclusivity flags and two ushort values,
 * exposed as dependency properties. The constructor fills the axis combos from two pools: five
 * combos get only the seven "ALT"/J3z axes, while the four in nonDeadmanComboBoxes also get eight
 * plain axes. When a combo's selection changes, axisSelectionChanged withdraws the newly chosen
 * axis from the other combos and hands the previously chosen one back to the combos allowed to
 * hold it. Failures in construction and selection handling are written to the shared log instead
 * of being thrown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;

namespace PlatinumView
{
    /// <summary>
    /// Logique d'interaction pour SettingsCustomControlsPage.xaml
    /// </summary>
    public partial class SettingsCustomControlsPage : Page, INotifyPropertyChanged
    {
        //Attributes
        private Logs myLogs = Logs.Instance;

        //Properties
        public static readonly DependencyProperty TubeInversionProperty = DependencyProperty.Register("TubeInversion", typeof(Boolean), typeof(SettingsCustomControlsPage));
        /// <summary>
        /// These properties are registered with no metadata, so each Boolean flag starts at false
        /// until something sets it.
        /// </summary>
        public static readonly DependencyProperty J4ExclusiveProperty = DependencyProperty.Register("J4Exclusive", typeof(Boolean), typeof(SettingsCustomControlsPage));
        public static readonly DependencyProperty J3ExclusiveProperty = DependencyProperty.Register("J3Exclusive", typeof(Boolean), typeof(SettingsCustomControlsPage));
        public static readonly DependencyProperty J2ExclusiveProperty = DependencyProperty.Register("J2Exclusive", typeof(Boolean), typeof(SettingsCustomControlsPage));
        public static readonly DependencyProperty J1ExclusiveProperty = DependencyProperty.Register("J1Exclusive", typeof(Boolean), typeof(SettingsCustomControlsPage));
        public static readonly DependencyProperty ColumnInversionProperty = DependencyProperty.Register("ColumnInversion", typeof(Boolean), typeof(SettingsCustomControlsPage));
        public static readonly DependencyProperty FocalInversionProperty = DependencyProperty.Register("FocalInversion", typeof(Boolean), typeof(SettingsCustomControlsPage));
        public static readonly DependencyProperty TiltingInversionProperty = DependencyProperty.Register("TiltingInversion", typeof(Boolean), typeof(SettingsCustomControlsPage));
        public static readonly DependencyProperty LifterInversionProperty = DependencyProperty.Register("LifterInversion", typeof(Boolean), typeof(SettingsCustomControlsPage));
        public static readonly DependencyProperty CrossInversionProperty = DependencyProperty.Register("CrossInversion", typeof(Boolean), typeof(SettingsCustomControlsPage));
        public static readonly DependencyProperty LongInversionProperty = DependencyProperty.Register("LongInversion", typeof(Boolean), typeof(SettingsCustomControlsPage));
        public static readonly DependencyProperty InvertLongitudinalProperty = DependencyProperty.Register("InvertLongitudinal", typeof(Boolean), typeof(SettingsCustomControlsPage));
        public static readonly DependencyProperty TransversalInversionProperty = DependencyProperty.Register("TransversalInversion", typeof(Boolean), typeof(SettingsCustomControlsPage));
        /// <summary>
        /// Registered as ushort with no metadata, so freq and delta start at 0, and the casts in
        /// their getters hold because only ushort values are accepted.
        /// </summary>
        public static readonly DependencyProperty freqProperty = DependencyProperty.Register("freq", typeof(ushort), typeof(SettingsCustomControlsPage));
        public static readonly DependencyProperty deltaProperty = DependencyProperty.Register("delta", typeof(ushort), typeof(SettingsCustomControlsPage));


        //Events
        public event RoutedEventHandler TextBoxClicked;
        public event PropertyChangedEventHandler PropertyChanged;
        private void onPropertyChanged(String name)
        {
            // Copying the delegate first means a handler removed between the null check and the
            // call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }


        //Binding
        public Boolean TubeInversion
        {
            get { return (Boolean)GetValue(TubeInversionProperty); }
            // Bindings and XAML write a dependency property through SetValue directly, bypassing
            // this wrapper, so PropertyChanged fires only when the property is assigned from code;
            // every property below follows the same pattern.
            set
            {
                SetValue(TubeInversionProperty, value);
                onPropertyChanged("TubeInversion");
            }
        }
        public Boolean J4Exclusive
        {
            get { return (Boolean)GetValue(J4ExclusiveProperty); }
            set
            {
                SetValue(J4ExclusiveProperty, value);
                onPropertyChanged("J4Exclusive");
            }
        }
        public Boolean J3Exclusive
        {
            get { return (Boolean)GetValue(J3ExclusiveProperty); }
            set
            {
                SetValue(J3ExclusiveProperty, value);
                onPropertyChanged("J3Exclusive");
            }
        }
        public Boolean J2Exclusive
        {
            get { return (Boolean)GetValue(J2ExclusiveProperty); }
            set
            {
                SetValue(J2ExclusiveProperty, value);
                onPropertyChanged("J2Exclusive");
            }
        }
        public Boolean J1Exclusive
        {
            get { return (Boolean)GetValue(J1ExclusiveProperty); }
            set
            {
                SetValue(J1ExclusiveProperty, value);
                onPropertyChanged("J1Exclusive");
            }
        }
        public Boolean ColumnInversion
        {
            get { return (Boolean)GetValue(ColumnInversionProperty); }
            set
            {
                SetValue(ColumnInversionProperty, value);
                onPropertyChanged("ColumnInversion");
            }
        }
        public Boolean FocalInversion
        {
            get { return (Boolean)GetValue(FocalInversionProperty); }
            set
            {
                SetValue(FocalInversionProperty, value);
                onPropertyChanged("FocalInversion");
            }
        }
        public Boolean TiltingInversion
        {
            get { return (Boolean)GetValue(TiltingInversionProperty); }
            set
            {
                SetValue(TiltingInversionProperty, value);
                onPropertyChanged("TiltingInversion");
            }
        }
        public Boolean LifterInversion
        {
            get { return (Boolean)GetValue(LifterInversionProperty); }
            set
            {
                SetValue(LifterInversionProperty, value);
                onPropertyChanged("LifterInversion");
            }
        }
        public Boolean CrossInversion
        {
            get { return (Boolean)GetValue(CrossInversionProperty); }
            set
            {
                SetValue(CrossInversionProperty, value);
                onPropertyChanged("CrossInversion");
            }
        }
        public Boolean LongInversion
        {
            get { return (Boolean)GetValue(LongInversionProperty); }
            set
            {
                SetValue(LongInversionProperty, value);
                onPropertyChanged("LongInversion");
            }
        }
        public Boolean InvertLongitudinal
        {
            get { return (Boolean)GetValue(InvertLongitudinalProperty); }
            set
            {
                SetValue(InvertLongitudinalProperty, value);
                onPropertyChanged("InvertLongitudinal");
            }
        }
        public Boolean TransversalInversion
        {
            get { return (Boolean)GetValue(TransversalInversionProperty); }
            set
            {
                SetValue(TransversalInversionProperty, value);
                onPropertyChanged("TransversalInversion");
            }
        }
        public ushort freq
        {
            get { return (ushort)GetValue(freqProperty); }
            set
            {
                SetValue(freqProperty, value);
                onPropertyChanged("freq");
            }
        }
        public ushort delta
        {
            get { return (ushort)GetValue(deltaProperty); }
            set
            {
                SetValue(deltaProperty, value);
                onPropertyChanged("delta");
            }
        }



        //comboBox management
        private HashSet<ComboBox> allComboBoxes = new HashSet<ComboBox>();
        /// <summary>
        /// The four combos that accept plain axes as well as ALT ones; axisSelectionChanged returns
        /// a freed plain axis only to these.
        /// </summary>
        private HashSet<ComboBox> nonDeadmanComboBoxes = new HashSet<ComboBox>();




        //Methodes
        public SettingsCustomControlsPage(Window1 mainWindow)
        {
            // If mainWindow is null the exception skips InitializeComponent, so the named controls
            // stay unset and the page is left with nothing filled; the error is only logged.
            try
            {
                if (mainWindow == null)
                {
                    throw new Exception("The SettingsCustomControlsPage can't find the main window");
                }
                InitializeComponent();

                //comboBox management
                {
                    // Ends up holding the seven alternative-only items plus eight plain ones,
                    // fifteen in all.
                    HashSet<PlatinumComboBoxItem<int>> joystickAxis = new HashSet<PlatinumComboBoxItem<int>>();
                    


                    //alternativeOnlyAxis
                    HashSet<PlatinumComboBoxItem<int>> alternativeOnlyAxis = new HashSet<PlatinumComboBoxItem<int>>();
                    // These seven ids must stay identical to the list in isAlternativeOnly, or a
                    // freed axis would be returned to the wrong set of combos.
                    alternativeOnlyAxis.Add(new PlatinumComboBoxItem<int>() { AttachedObject = 2, Content = "J1x - ALT" });
                    alternativeOnlyAxis.Add(new PlatinumComboBoxItem<int>() { AttachedObject = 3, Content = "J1y - ALT" });
                    alternativeOnlyAxis.Add(new PlatinumComboBoxItem<int>() { AttachedObject = 6, Content = "J2x - ALT" });
                    alternativeOnlyAxis.Add(new PlatinumComboBoxItem<int>() { AttachedObject = 7, Content = "J2y - ALT" });
                    alternativeOnlyAxis.Add(new PlatinumComboBoxItem<int>() { AttachedObject = 11, Content = "J3x - ALT" });
                    alternativeOnlyAxis.Add(new PlatinumComboBoxItem<int>() { AttachedObject = 12, Content = "J3y - ALT" });
                    alternativeOnlyAxis.Add(new PlatinumComboBoxItem<int>() { AttachedObject = 10, Content = "J3z" });

                    //TubeComboBox
                    fillComboBoxItems<int>(tubeJoystick, alternativeOnlyAxis);

                    //ColumnComboBox
                    fillComboBoxItems<int>(columnJoystick, alternativeOnlyAxis);

                    //LifterComboBox
                    fillComboBoxItems<int>(lifterJoystick, alternativeOnlyAxis);

                    //TiltingComboBox
                    fillComboBoxItems<int>(tiltingJoystick, alternativeOnlyAxis);

                    //FocalComboBox
                    fillComboBoxItems<int>(focalJoystick, alternativeOnlyAxis);

                    

                    //normal item in difference with TubeComboBox Item
                    foreach (PlatinumComboBoxItem<int> item in alternativeOnlyAxis)
                    {
                        // Shares the same item instances as the alternative pool; this is harmless
                        // because fillComboBoxItems adds clones rather than these objects.
                        joystickAxis.Add(item);
                    }

                    // None of these plain ids appears in isAlternativeOnly, so once freed they go
                    // back only to the non-deadman combos.
                    joystickAxis.Add(new PlatinumComboBoxItem<int>() { AttachedObject = 0, Content = "J1x" });
                    joystickAxis.Add(new PlatinumComboBoxItem<int>() { AttachedObject = 1, Content = "J1y" });
                    joystickAxis.Add(new PlatinumComboBoxItem<int>() { AttachedObject = 4, Content = "J2x" });
                    joystickAxis.Add(new PlatinumComboBoxItem<int>() { AttachedObject = 5, Content = "J2y" });
                    joystickAxis.Add(new PlatinumComboBoxItem<int>() { AttachedObject = 8, Content = "J3x" });
                    joystickAxis.Add(new PlatinumComboBoxItem<int>() { AttachedObject = 9, Content = "J3y" });
                    joystickAxis.Add(new PlatinumComboBoxItem<int>() { AttachedObject = 13, Content = "J4x" });
                    joystickAxis.Add(new PlatinumComboBoxItem<int>() { AttachedObject = 14, Content = "J4y" });




                    //CrossComboBox
                    fillComboBoxItems<int>(crossJoystick, joystickAxis);

                    //LongComboBox
                    fillComboBoxItems<int>(longJoystick, joystickAxis);

                    //TransversalComboBox
                    fillComboBoxItems<int>(transversalJoystick, joystickAxis);

                    //LongitudinalComboBox
                    fillComboBoxItems<int>(longitudinalJoystick, joystickAxis);

                    //HashSet containing all comboBox
                    allComboBoxes = new HashSet<ComboBox>();
                    // Every combo listed here has a chosen axis stripped from it by
                    // axisSelectionChanged. A new axis combo must be added here as well as filled
                    // above, and also to nonDeadmanComboBoxes if it takes plain axes.
                    allComboBoxes.Add(tubeJoystick);
                    allComboBoxes.Add(focalJoystick);
                    allComboBoxes.Add(columnJoystick);
                    allComboBoxes.Add(crossJoystick);
                    allComboBoxes.Add(longJoystick);
                    allComboBoxes.Add(tiltingJoystick);
                    allComboBoxes.Add(lifterJoystick);
                    allComboBoxes.Add(longitudinalJoystick);
                    allComboBoxes.Add(transversalJoystick);

                    //HashSet containing non deadman combo
                    nonDeadmanComboBoxes = new HashSet<ComboBox>();
                    nonDeadmanComboBoxes.Add(crossJoystick);
                    nonDeadmanComboBoxes.Add(longJoystick);
                    nonDeadmanComboBoxes.Add(longitudinalJoystick);
                    nonDeadmanComboBoxes.Add(transversalJoystick);
                }


                //setting custom button(s) combobox
                {
                    // This list is separate from the axis pools and is not in allComboBoxes, so
                    // axis reshuffling never touches the custom button combo.
                    HashSet<PlatinumComboBoxItem<int>> customButtons = new HashSet<PlatinumComboBoxItem<int>>();
                    customButtons.Add(new PlatinumComboBoxItem<int>() { AttachedObject = 0, Content = "Microphone" });
                    customButtons.Add(new PlatinumComboBoxItem<int>() { AttachedObject = 1, Content = "Save LIH" });

                    foreach (PlatinumComboBoxItem<int> item in customButtons)
                    {
                        customButtonComboBox.Items.Add(item);
                    }
                    // Preselects the first added choice so the combo never starts empty.
                    customButtonComboBox.SelectedIndex = 0;
                }
            }
            catch (Exception exc)
            {
                // Any exception from the block above ends up here, leaving later steps undone, for
                // example the custom button list if the axis setup threw.
                myLogs.addLogEntry("SettingsCustomControlsPage cannot initialize! - " + PlatinumTools.getEntireExceptionMessage(exc), 1);
            }
        }
        /// <summary>
        /// Adds the result of getClone for each item, not the item itself, so one pool can fill
        /// several combos. Later removals must therefore match items by AttachedObject rather than
        /// by reference.
        /// </summary>
        private static void fillComboBoxItems<T>(ComboBox combo, HashSet<PlatinumComboBoxItem<T>> set)
        {
            foreach (PlatinumComboBoxItem<T> item in set)
            {
                combo.Items.Add(item.getClone());
            }
        }

        //route event for ShowMessageBoxPage
        private void settingsTextBoxClicked(object sender, MouseButtonEventArgs e)
        {
            // Forwards the original sender and mouse arguments unchanged, so subscribers see which
            // text box was clicked.
            if (TextBoxClicked != null)
            {
                TextBoxClicked(sender, e);
            }
        }
        /// <summary>
        /// Example: tubeJoystick switches from "J3z" (10) to "J1x - ALT" (2). Id 2 is taken out of
        /// the other eight combos; then id 10, being alternative-only, is cloned back into those
        /// eight. If crossJoystick switches from J1x (0) to J2x (4), id 4 is removed elsewhere and
        /// id 0 returns only to longJoystick, longitudinalJoystick and transversalJoystick.
        /// </summary>
        private void axisSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Expects a ComboBox whose items are PlatinumComboBoxItem<int>; any other sender
                // or item type throws and is logged below.
                ComboBox source = (ComboBox)sender;
                PlatinumComboBoxItem<int> selectedItem = (PlatinumComboBoxItem<int>)source.SelectedItem;
                PlatinumComboBoxItem<int> toRemove = null;

                // SelectedItem is null when the selection is cleared; then nothing is removed and
                // only the old choice is handed back.
                if (selectedItem != null)
                {
                    //remove suppressed old item
                    foreach (ComboBox combo in allComboBoxes)
                    {
                        // The source combo is recognised by its Name, so each axis combo needs a
                        // distinct name for it to be skipped correctly.
                        if (!combo.Name.Equals(source.Name))
                        {
                            foreach (PlatinumComboBoxItem<int> item in combo.Items)
                            {
                                // Compared by id because every combo holds its own clone of the
                                // item, never the source's instance.
                                if (item.AttachedObject == selectedItem.AttachedObject)
                                {
                                    toRemove = item;
                                }
                            }

                            //remove
                            if (toRemove != null)
                            {
                                // Removes the last matching item found in this combo's list.
                                combo.Items.Remove(toRemove);
                            }
                        }
                    }
                }

                //re-add removed item
                foreach (PlatinumComboBoxItem<int> item in e.RemovedItems)
                {
                    // RemovedItems holds the previous selection; on a combo's first selection it
                    // is empty, so nothing is re-added.
                    int id = item.AttachedObject;
                    // The id alone decides which combos may take the axis back, mirroring how the
                    // constructor filled them.
                    if (isAlternativeOnly(id))
                    {
                        //add to all combo
                        foreach (ComboBox combo in allComboBoxes)
                        {
                            if (!combo.Name.Equals(source.Name))
                            {
                                // Items.Add appends, so a returned axis goes to the end of each
                                // list and list order drifts from the initial order after swaps.
                                combo.Items.Add(item.getClone());
                            }
                        }
                    }
                    else
                    {
                        //add to non deadman combo
                        foreach (ComboBox combo in nonDeadmanComboBoxes)
                        {
                            if (!combo.Name.Equals(source.Name))
                            {
                                // Plain axes are never given to the five combos that received only
                                // alternative axes when the page was built.
                                combo.Items.Add(item.getClone());
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                myLogs.addLogEntry("Unable to change axis selection in Table APR page - " + PlatinumTools.getEntireExceptionMessage(exc), 1);
            }
        }
        /// <summary>
        /// Returns true for exactly the seven ids of the alternative pool; for example, 10 gives
        /// true and 13 gives false.
        /// </summary>
        private static bool isAlternativeOnly(int id)
        {
            if (id == 2 ||
                id == 3 ||
                id == 6 ||
                id == 7 ||
                id == 11 ||
                id == 12 ||
                id == 10)
            {
                return true;
            }
            else
            {
                return false;
            }

        }

        public void clearAllBindings()
        {
            // Passes the page's mainPanel to the shared PlatinumTools helper of the same name.
            PlatinumTools.clearAllBindings(mainPanel);
        }
    }
}
