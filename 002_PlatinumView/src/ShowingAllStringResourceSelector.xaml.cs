/*
 * A WPF control that exposes Collection and its allowed ids to its items control and reports
 * clicks on its PlatinumItemToggleButton items through selectionChanged, passing the id of the
 * clicked StringResource. connectToDB sets Collection and Selectionnables, and it rejects a set
 * that shares no id with the collection. changeSelectables swaps the set without that check. A
 * click does not set Selection; selectById does.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.Generic;
using System.Linq;

namespace PlatinumView
{
    /// <summary>
    /// Logique d'interaction pour ShowingAllDBResourceSelector.xaml
    /// </summary>
    public partial class ShowingAllStringResourceSelector : ObjectSelector<StringResource>, INotifyPropertyChanged
    {

        #region events and properties

        public event RoutedEventHandler selectionChanged;

        public event PropertyChangedEventHandler PropertyChanged;
        private void onPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        public static readonly DependencyProperty SelectionnablesProperty = DependencyProperty.Register("Selectionnables", typeof(HashSet<string>), typeof(ShowingAllStringResourceSelector));
        public HashSet<string> Selectionnables
        {
            get
            {
                return (HashSet<string>)GetValue(SelectionnablesProperty);
            }
            set
            {
                SetValue(SelectionnablesProperty, value);
                onPropertyChanged("Selectionnables");
            }
        }

        public static readonly DependencyProperty ForbiddenProperty = DependencyProperty.Register("Forbidden", typeof(bool), typeof(ShowingAllStringResourceSelector));
        public bool Forbidden
        {
            get
            {
                return (bool)GetValue(ForbiddenProperty);
            }
            set
            {
                SetValue(ForbiddenProperty, value);
                onPropertyChanged("Forbidden");
            }
        }

        /// <summary>
        /// Defaults to 60 through UIPropertyMetadata, while the other properties here take their
        /// type's default. Setters reached through XAML or bindings skip onPropertyChanged.
        /// </summary>
        public static readonly DependencyProperty ButtonsSizeProperty = DependencyProperty.Register("ButtonsSize", typeof(int), typeof(ShowingAllStringResourceSelector),
                                         new UIPropertyMetadata(60));
        public int ButtonsSize
        {
            get
            {
                return (int)GetValue(ButtonsSizeProperty);
            }
            set
            {
                SetValue(ButtonsSizeProperty, value);
                onPropertyChanged("ButtonsSize");
            }
        }

        #endregion

        #region window management
        /// <summary>
        /// The control starts inactive with no selection, an empty Collection and no allowed set.
        /// Selectionnables stays null until connectToDB or changeSelectables runs.
        /// </summary>
        public ShowingAllStringResourceSelector()
        {
            InitializeComponent();
            myItemsControl.DataContext = this;
            Active = false;
            Selection = null;
            Collection = new StringResources();
            Selectionnables = null;
        }
        /// <summary>
        /// The mouse event is marked handled so it routes no further. The sender must be a
        /// PlatinumItemToggleButton whose AttachedObject is a StringResource; otherwise a cast
        /// yields null and reading myId throws.
        /// </summary>
        private void itemClicked(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            PlatinumItemToggleButton button = sender as PlatinumItemToggleButton;
            StringResource selectedResource = button.AttachedObject as StringResource;
            if(selectionChanged!=null)
            {
                selectionChanged(this, new StringEventArgs(selectedResource.myId));
            }
        }
        /// <summary>
        /// Makes every id in the collection selectable. The foreach runs before any null check, so
        /// a null collection throws there and not with the other overload's message.
        /// </summary>
        public void connectToDB(StringResources collection)
        {
            HashSet<string> allSelectables = new HashSet<string>();
            foreach (StringResource value in collection)
            {
                allSelectables.Add(value.myId);
            }
            connectToDB(collection, allSelectables);
        }
        public void connectToDB(StringResources collection, HashSet<string> selectables)
        {

            if (collection == null)
            {
                throw new Exception("ShowingAllStringResourceSelector is unable to initialize with null collection");
            }
            if (selectables == null)
            {
                throw new Exception("ShowingAllStringResourceSelector is unable to initialize with null selectables");
            }
            // Collection is replaced before the match check, so when that check throws, the new
            // collection is kept and Selectionnables keeps its old value.
            Collection = collection;
            // Set when at least one selectable id equals a resource id. The loops never stop
            // early. Example: ids {"1","2"} with selectables {"2","9"} pass; {"9"} alone throws,
            // and so does an empty set.
            bool transmitionTest = false;
            foreach (string value in selectables)
            {
                foreach (StringResource resource in collection)
                {
                    if (resource.myId.Equals(value))
                    {
                        transmitionTest = true;
                    }
                }
            }
            if (!transmitionTest)
            {
                throw new Exception("The widget cannot be 'database - instanciated' : no correspondance found between Collection and selectables");
            }
            else { Selectionnables = selectables; }
        }
        /// <summary>
        /// Follows the same null rule as connectToDB, but the new set is not checked against
        /// Collection.
        /// </summary>
        public void changeSelectables(HashSet<string> selectables)
        {
            if (selectables == null)
            {
                throw new Exception("ShowingAllStringResourceSelector is unable to initialize with null selectables");
            }
            Selectionnables = selectables;
        }
        /// <summary>
        /// Takes the item at index if its id is allowed; otherwise it retries at the next position,
        /// wrapping from the last to 0. Example: with Count 3 and item 2 not allowed, item 0 is
        /// tried next. At least one item must be allowed, or the recursion never ends.
        /// </summary>
        private void chooseSelectable(int index)
        {
            StringResource newSelection = Collection.ElementAt(index);
            string selectionId = newSelection.myId;
            if (Selectionnables.Contains(selectionId))
            {
                Selection = newSelection;
            }
            else
            {
                if (index == Collection.Count() - 1)
                {
                    index = 0;
                }
                else
                {
                    index++;
                }
                chooseSelectable(index);
            }
        }
        /// <summary>
        /// Selection is null until selectById finds a match, and a non-numeric id throws
        /// FormatException from Convert.ToInt32.
        /// </summary>
        public int getDBIndexSelection()
        {
            return Convert.ToInt32(Selection.myId);
        }


        /// <summary>
        /// Every item is scanned, so with duplicate ids the last match wins; an unknown id leaves
        /// Selection unchanged.
        /// </summary>
        public void selectById(string id)
        {
            for (int currentIndex = 0; currentIndex < Collection.Count; currentIndex++)
            {
                StringResource currentResource = Collection.ElementAt(currentIndex);
                String resourceId = currentResource.myId;
                if (resourceId.Equals(id))
                {
                    Selection = Collection.ElementAt(currentIndex);
                }
            }
        }
        #endregion
    }
}
