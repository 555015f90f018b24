/*
 * A user control that shows one numeric reading for an axis picked from a combo box, and lets the
 * owner delete it or react to a change of axis through its two events. The control runs in regular
 * mode (1), where setValue updates the shown reading live. It can also run in display mode (3),
 * where a stored value is shown and the axis is locked. The edit button switches between display
 * mode and edit mode (2), and setFrozen does the locking and the icon change for each switch.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;

namespace PlatinumView
{
    public partial class AxisRecorder : UserControl
    {
        #region handlers and events

        public delegate void DeleteAxisRecorderQueryHandler(object sender, EventArgs e);
        public event DeleteAxisRecorderQueryHandler DeleteAxisRecorderQuery;

        public delegate void AxisSelectionChangedHandler(object sender, EventArgs e);
        public event AxisSelectionChangedHandler AxisSelectionChanged;

        #endregion handlers and events

        #region member variables / state initializers

        //1 - regular mode
        //2 - edit mode
        //3 - display mode
        //4 - alignment mode
        public const int ALIGNMENT_MODE = 4;
        /// <summary>
        /// Every constructor overwrites this with 1 or 3, so the value 4 is only seen if a
        /// constructor is added that leaves it alone.
        /// </summary>
        int myMode = 4;
        /// <summary>
        /// While true, setValue is ignored and the combo box is disabled; only setFrozen changes
        /// it.
        /// </summary>
        bool isFrozen = false;
        /// <summary>
        /// The value fixed at construction; the edit button writes it back when leaving edit mode,
        /// undoing any live values shown meanwhile.
        /// </summary>
        double myFrozenValue;

        #endregion member variables / state initializers

        #region Constructors

        //default constructor. sets up the mode that the control will be in 
        //when it starts up
        public AxisRecorder(HashSet<PlatinumComboBoxItem<ushort>> collec)
        {
            InitializeComponent();

            // Items are added in the set's enumeration order, which HashSet does not define.
            foreach (PlatinumComboBoxItem<ushort> item in collec)
            {
                axisSelection.Items.Add(item);
            }

            myMode = 1;
        }

        //selects the axis in the list
        public AxisRecorder(HashSet<PlatinumComboBoxItem<ushort>> collec, ushort axis)
        {
            InitializeComponent();

            foreach (PlatinumComboBoxItem<ushort> item in collec)
            {
                axisSelection.Items.Add(item);
            }

            myMode = 1;

            // Every item whose axis matches is selected in turn, so with duplicates the last one
            // wins; with no match nothing is selected.
            foreach (PlatinumComboBoxItem<ushort> item in axisSelection.Items)
            {
                ushort attachedAxis = item.AttachedObject;

                if(attachedAxis == axis)
                {
                    // Subscribers can attach to AxisSelectionChanged only after the constructor
                    // returns, so this initial selection reaches none of them.
                    axisSelection.SelectedItem = item;
                }
            }
        }

        //this constructor starts the widget in display mode
        public AxisRecorder(HashSet<PlatinumComboBoxItem<ushort>> collec, double value, ushort axis)
        {
            InitializeComponent();

            foreach (PlatinumComboBoxItem<ushort> item in collec)
            {
                axisSelection.Items.Add(item);
            }

            // Locks the combo box before the axis is selected; setting SelectedItem from code
            // still works on a disabled control.
            setFrozen(true);

            myMode = 3;
            myFrozenValue = value;
            // Convert.ToString uses the current culture, so a value of 1.5 may show as "1,5".
            currentValue.Content = Convert.ToString(value);
            editButton.Visibility = Visibility.Visible;

            foreach (PlatinumComboBoxItem<ushort> item in axisSelection.Items)
            {
                ushort attachedAxis = item.AttachedObject;
                
                if (attachedAxis == axis)
                {
                    axisSelection.SelectedItem = item;
                }
            }
        }

        public AxisRecorder(HashSet<PlatinumComboBoxItem<ushort>> collec, double value, ushort axis, bool displayOnly)
        {
            InitializeComponent();

            foreach (PlatinumComboBoxItem<ushort> item in collec)
            {
                axisSelection.Items.Add(item);
            }

            setFrozen(true);

            myMode = 3;
            myFrozenValue = value;
            currentValue.Content = Convert.ToString(value);
            // With displayOnly true the edit button is hidden, so the control stays in mode 3 for
            // good.
            if(displayOnly)
            {
                editButton.Visibility = Visibility.Hidden;
            }
            else
            {
                editButton.Visibility = Visibility.Visible;
            }

            foreach (PlatinumComboBoxItem<ushort> item in axisSelection.Items)
            {
                ushort attachedAxis = item.AttachedObject;

                if (attachedAxis == axis)
                {
                    axisSelection.SelectedItem = item;
                }
            }
        }
        #endregion constructos

        #region functions

        private void DeleteWidgetQuery_Click(object sender, RoutedEventArgs e)
        {
            if (null != DeleteAxisRecorderQuery)
            {
                DeleteAxisRecorderQuery(this, new EventArgs());
            }
        }

        private void axisSelection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (null != AxisSelectionChanged)
            {
                AxisSelectionChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Only unfrozen controls update, that is modes 1 and 2; in mode 3 the stored value stays
        /// on screen.
        /// </summary>
        public void setValue(double val)
        {
            if(!isFrozen)
            {
                currentValue.Content = Convert.ToString(val);
            }
        }

        private void setFrozen(bool freeze)
        {
            // FindResource throws if either key is missing from the application resources, and the
            // cast fails if the resource is not a BitmapImage.
            System.Windows.Media.Imaging.BitmapImage cancelImage = (System.Windows.Media.Imaging.BitmapImage)Application.Current.FindResource("cancelImage");
            System.Windows.Media.Imaging.BitmapImage editImage = (System.Windows.Media.Imaging.BitmapImage)Application.Current.FindResource("editImage");

            if (freeze)
            {
                isFrozen = true;
                // A frozen control shows the edit icon; an unfrozen one shows the cancel icon,
                // since the same button then cancels the edit.
                cancelEditImage.Source = editImage;
                axisSelection.IsEnabled = false;
            }
            else
            {
                isFrozen = false;
                cancelEditImage.Source = cancelImage;
                axisSelection.IsEnabled = true;
            }
        }

        private void editButton_Click(object sender, RoutedEventArgs e)
        {
            // In mode 1 neither branch matches, so the button does nothing.
            if(myMode == 3)
            {
                setFrozen(false);
                myMode = 2;
            }
            else if(myMode == 2)
            {
                setFrozen(true);
                // Restores the stored value, replacing whatever setValue showed during editing.
                currentValue.Content = Convert.ToString(myFrozenValue);
                myMode = 3;
            }
        }
        public int getMode()
        {
            return myMode;
        }
        #endregion functions
    }
}
