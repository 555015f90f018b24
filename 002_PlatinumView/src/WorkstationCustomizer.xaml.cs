using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace PlatinumView
{
    /// <summary>
    /// One row of the prepositions page: a workstation (gene ID, icon, table mode) and the imagers
    /// it accepts. The page does the database work through the three query events and answers
    /// with saveSucceeded, saveFailed or displayMessage.
    /// </summary>
    public partial class WorkstationCustomizer : UserControl
    {
        public delegate void DeleteContextQueryHandler(object sender, ObjectEventArgs<WorkstationsImagerPair> e);
        public delegate void SaveContextQueryHandler(object sender, ObjectEventArgs<WorkstationsImagerPair> e);
        public delegate void AddContextQueryHandler(object sender, ObjectEventArgs<WorkstationsImagerPair> e);
        public event DeleteContextQueryHandler DeleteContextQuery;
        public event SaveContextQueryHandler SaveContextQuery;
        public event AddContextQueryHandler AddContextQuery;

        private static readonly int[] modes = { PlatinumIDs.PlatinumModes.Tracking, PlatinumIDs.PlatinumModes.Direct, PlatinumIDs.PlatinumModes.Stitching,
            PlatinumIDs.PlatinumModes.Tomography, PlatinumIDs.PlatinumModes.None, PlatinumIDs.PlatinumModes.Urology, PlatinumIDs.PlatinumModes.Tomosynthesis };
        private static readonly int[] imagers = { PlatinumIDs.PlatinumImagers.drfCRCassettes, PlatinumIDs.PlatinumImagers.flash, PlatinumIDs.PlatinumImagers.wifi };

        /// <summary>
        /// The pair as last stored in the database; null for a row that was never saved.
        /// </summary>
        public WorkstationsImagerPair LastSavedContext { get; private set; }

        /// <summary>
        /// The pair sent with the last add or save query, stored once the page confirms it.
        /// </summary>
        private WorkstationsImagerPair pendingContext;

        private bool editable;
        /// <summary>
        /// True while the row is being edited (a new row starts in edit mode).
        /// </summary>
        public bool Editable
        {
            get { return editable; }
            set
            {
                editable = value;
                geneField.IsEnabled = value;
                resourceField.IsEnabled = value;
                modeSelection.IsEnabled = value;
                imagersPanel.IsEnabled = value;
                saveButton.IsEnabled = value;
                editButton.IsEnabled = !value;
            }
        }

        public WorkstationCustomizer()
        {
            InitializeComponent();
            foreach (int mode in modes)
                modeSelection.Items.Add(new PlatinumComboBoxItem<int>() { AttachedObject = mode, Content = PlatinumIDs.PlatinumModes.getDatabaseMode(mode) });
            foreach (int imager in imagers)
                imagersPanel.Children.Add(new CheckBox() { Content = PlatinumIDs.PlatinumImagers.getDatabaseImager(imager), Tag = imager, Margin = new Thickness(2) });
            Editable = true;
        }

        /// <summary>
        /// Shows a pair read from the database; the row leaves edit mode.
        /// </summary>
        public void connectToDB(WorkstationsImagerPair pair)
        {
            LastSavedContext = pair;
            geneField.Text = pair.workstation.myID.geneID.ToString();
            resourceField.Text = pair.workstation.myResourceId;
            foreach (PlatinumComboBoxItem<int> item in modeSelection.Items)
                if (item.AttachedObject == pair.workstation.myID.tableMode)
                    modeSelection.SelectedItem = item;
            foreach (CheckBox box in imagersPanel.Children)
                box.IsChecked = pair.availableImagers != null && pair.availableImagers.Contains((int)box.Tag);
            Editable = false;
        }

        public void saveSucceeded()
        {
            LastSavedContext = pendingContext;
            messageLabel.Text = "";
            Editable = false;
        }

        public void saveFailed()
        {
            displayMessage("Save failed!");
        }

        public void displayMessage(string message)
        {
            messageLabel.Text = message;
        }

        private void editClicked(object sender, RoutedEventArgs e)
        {
            Editable = true;
        }

        private void saveClicked(object sender, RoutedEventArgs e)
        {
            int gene;
            PlatinumComboBoxItem<int> mode = modeSelection.SelectedItem as PlatinumComboBoxItem<int>;
            if (!int.TryParse(geneField.Text, out gene) || mode == null)
            {
                displayMessage("Workstation number and table mode are required.");
                return;
            }
            HashSet<int> selectedImagers = new HashSet<int>();
            foreach (CheckBox box in imagersPanel.Children)
                if (box.IsChecked == true)
                    selectedImagers.Add((int)box.Tag);

            pendingContext = new WorkstationsImagerPair(new Workstation(resourceField.Text, new WorkstationID(gene, mode.AttachedObject),
                PlatinumIDs.PlatinumModes.getResource(mode.AttachedObject)), selectedImagers);
            if (LastSavedContext == null)
            {
                if (AddContextQuery != null)
                    AddContextQuery(this, new ObjectEventArgs<WorkstationsImagerPair>(pendingContext));
            }
            else if (SaveContextQuery != null)
                SaveContextQuery(this, new ObjectEventArgs<WorkstationsImagerPair>(pendingContext));
        }

        /// <summary>
        /// A row never saved only leaves the panel; a stored one is deleted through the page.
        /// </summary>
        private void deleteClicked(object sender, RoutedEventArgs e)
        {
            if (LastSavedContext == null)
            {
                Panel parent = Parent as Panel;
                if (parent != null)
                    parent.Children.Remove(this);
            }
            else if (DeleteContextQuery != null)
                DeleteContextQuery(this, new ObjectEventArgs<WorkstationsImagerPair>(LastSavedContext));
        }
    }
}
