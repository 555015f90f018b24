using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

namespace PlatinumView
{
    /// <summary>
    /// A UI for selecting several elements in a list of strings.
    /// </summary>
    public partial class MultipleStringSelector : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Raised when the selection changes.
        /// </summary>
        public event RoutedEventHandler selectionChanged;
        private delegate void Refresh();
        /// <summary>
        /// Association the "PropertyChanged" event with the "onPropertyChanged" method.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        #region Property
        /// <summary>
        /// The size of a button (default is 60px)
        /// </summary>
        public static readonly DependencyProperty ButtonsSizeProperty = DependencyProperty.Register("ButtonsSize", typeof(int), typeof(MultipleStringSelector), new UIPropertyMetadata(60));
        /// <summary>
        /// All the strings present in this control.
        /// </summary>
        public static readonly DependencyProperty CollectionProperty = DependencyProperty.Register("Collection", typeof(ObservableCollection<StringResource>), typeof(MultipleStringSelector));
        /// <summary>
        /// The selected Object.
        /// </summary>
        public static readonly DependencyProperty SelectionProperty = DependencyProperty.Register("Selection", typeof(HashSet<String>), typeof(MultipleStringSelector));

        private void onPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
        /// <summary>
        /// The size of a button.
        /// </summary>
        public int ButtonsSize
        {
            set
            {
                SetValue(ButtonsSizeProperty, value);
                onPropertyChanged("ButtonsSize");
            }
            get
            {
                return (int)GetValue(ButtonsSizeProperty);
            }
        }
        /// <summary>
        /// All the strings present in this control.
        /// </summary>
        public ObservableCollection<StringResource> Collection
        {
            set
            {
                SetValue(CollectionProperty, value);
                onPropertyChanged("Collection");
            }
            get
            {
                return (ObservableCollection<StringResource>)GetValue(CollectionProperty);
            }
        }
        /// <summary>
        /// The selected Object.
        /// </summary>
        public HashSet<String> Selection
        {
            set
            {
                SetValue(SelectionProperty, value);
                onPropertyChanged("Selection");
            }
            get
            {
                return (HashSet<String>)GetValue(SelectionProperty);
            }
        }
        #endregion
        /// <summary>
        /// Constructor
        /// </summary>
        public MultipleStringSelector()
        {
            InitializeComponent();
            // Only the ItemsControl gets this control as DataContext. The template's
            // DataContext.ButtonsSize bindings resolve here, and the UserControl's own DataContext
            // is left to its parent.
            myItemsControl.DataContext = this;
            // The items control has a collection to show before connectToDB is called.
            Collection = new StringResources();
        }

        /// <summary>
        /// Accept the click, then launch the event.
        /// </summary>
        /// <param name="sender">The Widget</param>
        /// <param name="e">Event</param>
        private void itemClicked(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Marking the preview press handled keeps the button from acting on the press itself.
            // IsChecked read below is therefore the state before this click.
            e.Handled = true;
            // The sender must be a PlatinumItemToggleButton whose AttachedObject is a
            // StringResource. Otherwise the next lines throw NullReferenceException.
            PlatinumItemToggleButton PlatinumItemToggleButton = sender as PlatinumItemToggleButton;
            StringResource stringResource = PlatinumItemToggleButton.AttachedObject as StringResource;
            // The set is copied and reassigned, never edited in place. SetValue with the same
            // reference does not count as a change and would notify nothing. Selection must be
            // non-null before the first click, for example through selectById, or this constructor
            // throws.
            HashSet<String> selectionCopy = new HashSet<String>(Selection);
            // A null IsChecked counts as unchecked.
            if (Convert.ToBoolean(PlatinumItemToggleButton.IsChecked))
            {
                // The last selected id is never removed, so at least one item stays selected once
                // any is.
                if(Selection.Count()>1){
                    selectionCopy.Remove(stringResource.myId);
                }
            }
            else
            {
                // Adding an id that is already present leaves the set unchanged.
                selectionCopy.Add(stringResource.myId);
            }
            Selection = selectionCopy;
            if (selectionChanged != null)
            {
                // This is raised even when the set did not change, such as a click on the only
                // selected item.
                selectionChanged(this, new ObjectEventArgs<HashSet<String>>(Selection));
            }
        }
        /// <summary>
        /// Instanciate a collection controled by this widget with the specified collection.
        /// </summary>
        /// <param name="collection">The specified collection</param>
        /// <exception cref="Exception">This widget throw an exception if the collection specified is null.</exception>
        public void connectToDB(StringResources collection)
        {
            if (collection == null)
            {
                throw new Exception("ShowingAllStringResourceSelector is unable to initialize with null collection");
            }
            Collection = collection;
        }
        /// <summary>
        /// Select a set of object contained in this collection by using a set of Ids.
        /// </summary>
        /// <typeparam name="T">The Type of the Ids</typeparam>
        /// <param name="toSelect">The Ids</param>
        public void selectById<T>(HashSet<T> toSelect)
        {
            HashSet<String> temp = new HashSet<string>();
            foreach (T element in toSelect)
            {
                // Ids are matched as strings through ToString. Ids 1 and 2 become "1" and "2", and
                // a null element becomes "". A null toSelect throws NullReferenceException.
                var toAdd = "" + element;
                temp.Add(toAdd);
            }
            // The given ids replace the whole selection rather than being added to it.
            Selection = temp;
        }
    }
}
