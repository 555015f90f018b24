/*
 * Code-behind for a control whose five combo boxes each pick a numeric colour code for one device
 * state. The constructor fills every box with the same colour entries, each pairing display text
 * with a ushort code, and selects its first entry. getCalibration copies each box's selected code
 * into an LEDCalibration. setCalibration applies a stored LEDCalibration back to the boxes by
 * value through PlatinumTools.comboBoxSelection, and logs and rethrows any failure.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace PlatinumView
{
    /// <summary>
    /// A UserControl to enable users to configure LED colours for various states of the device
    /// </summary>
    public partial class LEDCalibrationGrid : UserControl
    {
        /// <summary>
        /// The constructor. Initialises the control
        /// </summary>
        public LEDCalibrationGrid()
        {
            // The named combo boxes are only assigned inside InitializeComponent, so the
            // fillColours calls must come after it.
            InitializeComponent();

            // Each box gets its own freshly built set of items, so no item object is shared
            // between two boxes.
            fillColours(DefaultComboBox);
            fillColours(FluoroComboBox);
            fillColours(PrepComboBox);
            fillColours(ExposureComboBox);
            fillColours(ReadyComboBox);

        }

        private static void fillColours(ComboBox combo)
        {
            // The codes follow no visual order. Only the display names go up alphabetically as the
            // entries are added, and the order the box shows is whatever order the set yields its
            // items in.
            HashSet<PlatinumComboBoxItem<ushort>> colours = new HashSet<PlatinumComboBoxItem<ushort>>();
            colours.Add(new PlatinumComboBoxItem<ushort>() { AttachedObject = 15, Content = "Blinking all colours" });
            colours.Add(new PlatinumComboBoxItem<ushort>() { AttachedObject = 7, Content = "Green" });
            colours.Add(new PlatinumComboBoxItem<ushort>() { AttachedObject = 8, Content = "Green apple" });
            colours.Add(new PlatinumComboBoxItem<ushort>() { AttachedObject = 13, Content = "Magenta" });
            colours.Add(new PlatinumComboBoxItem<ushort>() { AttachedObject = 3, Content = "Midnight blue" });
            colours.Add(new PlatinumComboBoxItem<ushort>() { AttachedObject = 4, Content = "Ocean blue" });
            colours.Add(new PlatinumComboBoxItem<ushort>() { AttachedObject = 10, Content = "Orange" });
            colours.Add(new PlatinumComboBoxItem<ushort>() { AttachedObject = 12, Content = "Pink" });
            colours.Add(new PlatinumComboBoxItem<ushort>() { AttachedObject = 2, Content = "Purple" });
            colours.Add(new PlatinumComboBoxItem<ushort>() { AttachedObject = 11, Content = "Red" });
            colours.Add(new PlatinumComboBoxItem<ushort>() { AttachedObject = 5, Content = "Sky blue" });
            colours.Add(new PlatinumComboBoxItem<ushort>() { AttachedObject = 16, Content = "Slow changing" });
            colours.Add(new PlatinumComboBoxItem<ushort>() { AttachedObject = 6, Content = "Turquoise" });
            colours.Add(new PlatinumComboBoxItem<ushort>() { AttachedObject = 14, Content = "White" });
            colours.Add(new PlatinumComboBoxItem<ushort>() { AttachedObject = 9, Content = "Yellow" });
            // The items are moved into the box in the set's enumeration order, which makes
            // SelectedIndex 0 below the first item the set yields.
            foreach (var colour in colours)
            {
                combo.Items.Add(colour);
            }
            // Preselecting an item gives every box a non-null SelectedItem, which the casts in
            // getCalibration depend on.
            combo.SelectedIndex = 0;
        }


        /// <summary>
        /// Returns whether the configuration currently has validation errors
        /// </summary>
        /// <returns>Errors?</returns>
        public static bool hasErrors()
        {
            // Nothing in this method reads the combo boxes.
            bool errors = false;
            return errors;
        }

        /// <summary>
        /// Retrieves the current configuration
        /// </summary>
        /// <returns>The configuration</returns>
        public LEDCalibration getCalibration()
        {
            // An exception is thrown here only when hasErrors reports errors.
            if (hasErrors())
            {
                throw new Exception();
            }
            // Build the colours configuration
            LEDCalibration calibration = new LEDCalibration();
            PlatinumComboBoxItem<ushort> item;
            // A box with no selection would give a null item here, so reading AttachedObject would
            // throw a NullReferenceException.
            item = (PlatinumComboBoxItem<ushort>)DefaultComboBox.SelectedItem;
            calibration.DefaultColour = item.AttachedObject;
            item = (PlatinumComboBoxItem<ushort>)PrepComboBox.SelectedItem;
            calibration.PrepColour = item.AttachedObject;
            item = (PlatinumComboBoxItem<ushort>)ReadyComboBox.SelectedItem;
            calibration.ReadyColour = item.AttachedObject;
            item = (PlatinumComboBoxItem<ushort>)ExposureComboBox.SelectedItem;
            calibration.ExposureColour = item.AttachedObject;
            item = (PlatinumComboBoxItem<ushort>)FluoroComboBox.SelectedItem;
            calibration.FluoroColour = item.AttachedObject;
            return calibration;
        }

        /// <summary>
        /// Populates the configuration from the specified object
        /// </summary>
        /// <param name="calib">The configuration to apply</param>
        public void setCalibration(LEDCalibration calib)
        {
            // The boxes are set one at a time, so if a later call throws, the boxes already set
            // keep their new selections.
            try
            {
                // Set the colours
                PlatinumTools.comboBoxSelection<ushort>(DefaultComboBox, calib.DefaultColour);
                PlatinumTools.comboBoxSelection<ushort>(PrepComboBox, calib.PrepColour);
                PlatinumTools.comboBoxSelection<ushort>(ReadyComboBox, calib.ReadyColour);
                PlatinumTools.comboBoxSelection<ushort>(ExposureComboBox, calib.ExposureColour);
                PlatinumTools.comboBoxSelection<ushort>(FluoroComboBox, calib.FluoroColour);
            }
            catch (Exception ex)
            {
                // The error is logged with the full exception message, and the bare throw then
                // passes the original exception and its stack trace on to the caller.
                Logs.Instance.addLogEntry("Unable to set LED calibration - " + PlatinumTools.getEntireExceptionMessage(ex), EventTypes.error);
                throw;
            }
        }
    }
}
