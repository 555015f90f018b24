/*
 * Test window for a table mover that sends a chosen mover status code or a URO exam request (speed
 * percentage and centre position) to the shared TableService, and shows each status the service
 * reports back. Reported statuses arrive through the MoverStatusReceived event subscribed in the
 * constructor and are passed to the window's dispatcher before the label is changed.
 */
namespace PlatinumView
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;


    public partial class UroTests : System.Windows.Window
    {

        public UroTests()
        {
            this.InitializeComponent();
            // Each item pairs a label with the status code that sendStatusClicked sends; for
            // example, Suspension carries 8.
            HashSet<PlatinumComboBoxItem<UInt16>> comboBoxItemList = new HashSet<PlatinumComboBoxItem<UInt16>>();

            PlatinumComboBoxItem<UInt16> item = new PlatinumComboBoxItem<ushort>();
            item.AttachedObject = 4;
            item.Content = "Radio";
            comboBoxItemList.Add(item);

            item = new PlatinumComboBoxItem<ushort>();
            item.AttachedObject = 6;
            item.Content = "Stitching";
            comboBoxItemList.Add(item);

            item = new PlatinumComboBoxItem<ushort>();
            item.AttachedObject = 5;
            item.Content = "Tomography";
            comboBoxItemList.Add(item);

            item = new PlatinumComboBoxItem<ushort>();
            item.AttachedObject = 8;
            item.Content = "Suspension";
            comboBoxItemList.Add(item);

            item = new PlatinumComboBoxItem<ushort>();
            item.AttachedObject = 9;
            item.Content = "URO";
            comboBoxItemList.Add(item);

            // The combo box order, and so the item that SelectedIndex 0 picks, follows the set's
            // enumeration order rather than the order of the Add calls.
            foreach (PlatinumComboBoxItem<UInt16> i in comboBoxItemList)
            {
                uroComboBox.Items.Add(i);
            }
            uroComboBox.SelectedIndex = 0;
            TableService.Instance.MoverStatusReceived += new TableService.MoverStatusReceivedHandler(statusChanged);
        
        }



        private void statusChanged(object sender, IntEventArgs e) {
            // BeginInvoke queues the label update on the window's thread, because WPF controls may
            // only be changed by the thread that owns them; the handler returns without waiting
            // for it.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Refresh(delegate() {

                currentStatus.Content = e.myParam;
                
            }));  
        }

       
    
        private void sendUROPacketClicked(object sender, RoutedEventArgs e)
        {
            try
            {
                UnitValue center = new UnitValue(Convert.ToInt32(centerPosition.Text),Units.Instance.mm);
                // Convert.ToUInt16 rejects non-numbers, negatives and values over 65535, and the
                // check below narrows the range to 0–100, so an entry of 150 ends in the catch and
                // its message is shown.
                ushort speed = Convert.ToUInt16(speedField.Text);
                if(speed > 100){
                    throw new Exception("Incorrect speed percentage!");
                }


                TableService.Instance.startUROExam(speed,center);
            }
            catch (Exception exc)
            {
                resultsLabel.Text = PlatinumTools.getEntireExceptionMessage(exc);
            }

        }

        private void sendStatusClicked(object sender, RoutedEventArgs e)
        {
            PlatinumComboBoxItem<ushort> temp = (PlatinumComboBoxItem<ushort>)this.uroComboBox.SelectedItem;
            TableService.Instance.setMoverStatus(temp.AttachedObject);
        }
        private delegate void Refresh();
    }
}
