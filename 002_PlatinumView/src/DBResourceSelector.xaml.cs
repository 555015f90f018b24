/*
 * A WPF control that keeps one StringResource of Collection selected, limited to the ids in
 * Selectionnables. connectToDB fills Collection and the allowed set. changeSelectables then keeps
 * the current Selection or falls back to the first item. A click on the select button walks
 * forward from myIndex and raises selectionChanged with the next allowed id. Selection and myIndex
 * only move in changeSelectables and selectById.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;


using System.Collections.Generic;
using System.Linq;

namespace PlatinumView
{
    /// <summary>
    /// Logique d'interaction pour DBResourceSelector.xaml
    /// </summary>
    public partial class DBResourceSelector : ObjectSelector<StringResource>, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private void onPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// This property is registered without metadata, so its default is Visibility.Visible, the
        /// zero value of the enum. Only the CLR setter raises PropertyChanged; XAML and bindings
        /// write the dependency property directly and skip it.
        /// </summary>
        public static readonly DependencyProperty CaptionVisibilityProperty = DependencyProperty.Register("CaptionVisibility", typeof(Visibility), typeof(DBResourceSelector));
        public Visibility CaptionVisibility
        {
            get
            {
                return (Visibility)GetValue(CaptionVisibilityProperty);
            }
            set
            {
                SetValue(CaptionVisibilityProperty, value);
                onPropertyChanged("CaptionVisibility");
            }
        }
        public static readonly DependencyProperty CaptionTextProperty = DependencyProperty.Register("CaptionText", typeof(string), typeof(DBResourceSelector));
        public string CaptionText
        {
            get
            {
                return (string)GetValue(CaptionTextProperty);
            }
            set
            {
                SetValue(CaptionTextProperty,value);
                onPropertyChanged("CaptionText");
            }
        }

        public event RoutedEventHandler selectionChanged;
        public static readonly DependencyProperty SelectionnablesProperty = DependencyProperty.Register("Selectionnables", typeof(HashSet<string>), typeof(DBResourceSelector));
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

        /// <summary>
        /// Placeholder used when the current selection is no longer allowed. changeSelectables
        /// compares Selection to it with Equals to decide whether to fall back to the first item.
        /// </summary>
        private StringResource emptySelection = new StringResource("ERROR", "errorImage");
        public DBResourceSelector()
        {
            InitializeComponent();
            selectButton.DataContext = this;
            myCaption.DataContext = this;
            topLine.DataContext = this;
            Selection = emptySelection;
            Collection = new StringResources();
        }
        /// <summary>
        /// The allowed set is replaced only when it differs from the current one, and a null
        /// argument does nothing. Every exception is caught and dropped. For example, ElementAt(0)
        /// throws on an empty Collection, and the placeholder then stays selected.
        /// </summary>
        public void changeSelectables(HashSet<string> selectables)
        {
            try
            {
                if (selectables != null)
                {
                    if (this.Selectionnables == null || !(PlatinumTools.AreCollectionsEqual(this.Selectionnables, selectables)))
                    {
                        Selectionnables = selectables;
                        // A selection whose id has left the set drops to the placeholder. Example:
                        // with allowed {"1","3"} and Selection id "2", the placeholder is set here
                        // and the next step picks item 0.
                        if (Selection == null || !Selectionnables.Contains(Selection.myId))
                        {
                            Selection = emptySelection;
                        }
                    }
                    // This step also runs when the set was unchanged, so the placeholder set by
                    // the constructor is replaced by item 0 of Collection. That item is taken
                    // whether or not its id is allowed.
                    if (Selection.Equals(emptySelection))
                    {
                        myIndex = 0;
                        StringResource newVal = this.Collection.ElementAt(myIndex); ;
                        Selection = newVal;
                    }
                }
            }
            catch (Exception e) { }
        }
        public void connectToDB(StringResources collection, HashSet<string> selectables)
        {
            try
            {
                // This throw happens inside the try and is caught below it, so a null collection
                // is ignored and Collection stays as it was.
                if (collection == null)
                {
                    throw new Exception("DBResourceSelector is unable to initialize with null collection");
                }
                Collection = collection;
                changeSelectables(selectables);
            }
            catch (Exception e) { }
        }
        /// <summary>
        /// Unlike the two-argument overload, this one lets the null-collection exception reach the
        /// caller, and it makes every id in the collection selectable.
        /// </summary>
        public void connectToDB(StringResources collection)
        {
            if (collection == null)
            {
                throw new Exception("DBResourceSelector is unable to initialize with null collection");
            }
            Collection = collection;
            HashSet<string> selectables = new HashSet<string>();
            foreach(StringResource value in collection)
            {
                selectables.Add(value.myId);
            }
            changeSelectables(selectables);

        }

        /// <summary>
        /// The selected id is parsed with Convert.ToInt32, so "12" gives 12; a non-numeric id
        /// throws FormatException.
        /// </summary>
        public int getDBIndexSelection()
        {
            return Convert.ToInt32(Selection.myId);
        }

        private int myIndex;
        private void selectClicked(object sender, RoutedEventArgs e)
        {
            selectNextItem(myIndex);
        }
        /// <summary>
        /// The search starts after index, wraps from the last position to 0, and tries
        /// Collection.Count() positions, so the starting item is tried last. Example: with Count 3
        /// and index 1, it checks 2, 0, then 1. Selectionnables must be non-null, and if no id
        /// matches, nothing is raised.
        /// </summary>
        private void selectNextItem(int index)
        {
            if (Selectionnables.Count() > 0)
            {
                for (int tries = 0; tries < Collection.Count(); tries++)
                {
                    if (index == Collection.Count() - 1)
                    {
                        index = 0;
                    }
                    else
                    {
                        index++;
                    }
                    String selectionId = Collection.ElementAt(index).myId;
                    if (Selectionnables.Contains(selectionId))
                    {
                        if (selectionChanged != null)
                        {
                            selectionChanged(this, new StringEventArgs(selectionId));
                        }
                        return;
                    }
                }
            }
        }


        /// <summary>
        /// The whole list is scanned without stopping, so with duplicate ids the last match sets
        /// myIndex and Selection. An unknown id leaves both unchanged.
        /// </summary>
        public void selectById(string id)
        {
            for (int currentIndex = 0; currentIndex < Collection.Count; currentIndex++)
            {
                StringResource currentResource = Collection.ElementAt(currentIndex);
                String resourceId = currentResource.myId;
                if (resourceId.Equals(id))
                {
                    myIndex = currentIndex;
                    StringResource newValue = this.Collection.ElementAt(myIndex); ;
                    this.Selection = newValue;
                }
            }
        }
    }
}
