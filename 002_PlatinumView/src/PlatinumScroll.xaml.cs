/*
 * Shows a list of wrapped items as a window of rows, each counted as 60 units of height, that top
 * and down buttons move through. fill wraps each element of a collection in a ScrollObject with a
 * 1-based index and assigns the result to the inherited Collection. The CollectionModified handler
 * then resets MinimumScrollIndex, the index of the first row shown, to 1. The scroll buttons,
 * selectItem and the size handler all end in checkScrollButtons, which sets button visibility,
 * ItemsMaxHeight and MaximumElementsDisplayed from ActualHeight. Clicking an item raises
 * ItemSelected with its ScrollObject.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PlatinumView
{
    //---------------------------------------------------PlatinumScroll------------------------------------------------

    /// <summary>
    /// Interaction logic for PlatinumScroll.xaml
    /// </summary>
    public partial class PlatinumScroll : ObjectSelector<ScrollObject>, INotifyPropertyChanged
    {
        #region (events)

        /// <summary>
        /// Registered without metadata, so it reads 0.0 until sizeChanged or checkScrollButtons
        /// assigns a height.
        /// </summary>
        public static readonly DependencyProperty ItemsMaxHeightProperty =
        DependencyProperty.Register("ItemsMaxHeight", typeof(double), typeof(PlatinumScroll));

        public static readonly DependencyProperty MaximumElementsDisplayedProperty =
        DependencyProperty.Register("MaximumElementsDisplayed", typeof(int), typeof(PlatinumScroll));

        /// <summary>
        /// Index of the first row shown, starting at 1. The getter casts to uint, so any value
        /// stored must be a uint.
        /// </summary>
        public static readonly DependencyProperty MinimumScrollIndexProperty =
        DependencyProperty.Register("MinimumScrollIndex", typeof(uint), typeof(PlatinumScroll));

        /// <summary>
        /// The brush properties have no default. The constructor links three of them to resources
        /// and gives the two inactive ones fixed brushes.
        /// </summary>
        public static readonly DependencyProperty ItemsBackgroundProperty =
        DependencyProperty.Register("ItemsBackground", typeof(SolidColorBrush), typeof(PlatinumScroll));

        public static readonly DependencyProperty ItemsBackgroundInactiveNotSelectedProperty =
        DependencyProperty.Register("ItemsBackgroundInactiveNotSelected", typeof(SolidColorBrush), typeof(PlatinumScroll));

        public static readonly DependencyProperty ItemsBackgroundInactiveSelectedProperty =
        DependencyProperty.Register("ItemsBackgroundInactiveSelected", typeof(SolidColorBrush), typeof(PlatinumScroll));

        public static readonly DependencyProperty SelectedItemBackgroundProperty =
        DependencyProperty.Register("SelectedItemBackground", typeof(SolidColorBrush), typeof(PlatinumScroll));

        public static readonly DependencyProperty ItemsBorderBrushProperty =
        DependencyProperty.Register("ItemsBorderBrush", typeof(SolidColorBrush), typeof(PlatinumScroll));


        /// <summary>
        /// Raised only by the wrapper setters below. SetValue, SetResourceReference and resource
        /// changes do not raise it.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        private void onPropertyChanged(string name)
        {
            // The handler is copied to a local so that an unsubscribe between the null check and
            // the call cannot leave a null delegate being invoked.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(name));
        }
        #endregion (events)

        /// <summary>
        /// Count of items whose isVisible is true, recomputed by checkScrollButtons.
        /// </summary>
        private int nbVisible;

        #region (publics)

        /// <summary>
        /// Height left for the rows: the full ActualHeight, or ActualHeight minus
        /// scrollHeight.Height when a scroll button is shown.
        /// </summary>
        public double ItemsMaxHeight
        {
            get { return (double)this.GetValue(ItemsMaxHeightProperty); }
            set
            {
                this.SetValue(ItemsMaxHeightProperty, value);
                onPropertyChanged("ItemsMaxHeight");
            }
        }

        /// <summary>
        /// Number of whole 60-unit rows that fit in ItemsMaxHeight.
        /// </summary>
        public int MaximumElementsDisplayed
        {
            get { return (int)this.GetValue(MaximumElementsDisplayedProperty); }
            set
            {
                this.SetValue(MaximumElementsDisplayedProperty, value);
                onPropertyChanged("MaximumElementsDisplayed");
            }
        }

        public uint MinimumScrollIndex
        {
            get { return (uint)this.GetValue(MinimumScrollIndexProperty); }
            set
            {
                this.SetValue(MinimumScrollIndexProperty, value);
                onPropertyChanged("MinimumScrollIndex");
            }
        }

        public SolidColorBrush ItemsBackground
        {
            get { return (SolidColorBrush)this.GetValue(ItemsBackgroundProperty); }
            set
            {
                this.SetValue(ItemsBackgroundProperty, value);
                onPropertyChanged("ItemsBackground");
            }
        }

        public SolidColorBrush ItemsBackgroundInactiveNotSelected
        {
            get { return (SolidColorBrush)this.GetValue(ItemsBackgroundInactiveNotSelectedProperty); }
            set
            {
                this.SetValue(ItemsBackgroundInactiveNotSelectedProperty, value);
                onPropertyChanged("ItemsBackgroundInactiveNotSelected");
            }
        }

        public SolidColorBrush ItemsBackgroundInactiveSelected
        {
            get { return (SolidColorBrush)this.GetValue(ItemsBackgroundInactiveSelectedProperty); }
            set
            {
                this.SetValue(ItemsBackgroundInactiveSelectedProperty, value);
                onPropertyChanged("ItemsBackgroundInactiveSelected");
            }
        }

        public SolidColorBrush SelectedItemBackground
        {
            get { return (SolidColorBrush)this.GetValue(SelectedItemBackgroundProperty); }
            set
            {
                this.SetValue(SelectedItemBackgroundProperty, value);
                onPropertyChanged("SelectedItemBackground");
            }
        }

        public SolidColorBrush ItemsBorderBrush
        {
            get { return (SolidColorBrush)this.GetValue(ItemsBorderBrushProperty); }
            set
            {
                this.SetValue(ItemsBorderBrushProperty, value);
                onPropertyChanged("ItemsBorderBrush");
            }
        }


        public delegate void ItemSelectedHandler(object sender, ObjectEventArgs<ScrollObject> e);
        /// <summary>
        /// Raised by itemClicked. It does not change Selection; a handler that wants the item
        /// highlighted must call selectItem.
        /// </summary>
        public event ItemSelectedHandler ItemSelected;

        #endregion (publics)

        #region (constructor)
        /// <summary>
        /// Constructor
        /// </summary>
        public PlatinumScroll()
        {
            // Must run first, so that theGrid, myItemsControl and the buttons exist before they
            // are used below.
            InitializeComponent();

            // Every new Collection resets the scroll position and recomputes the buttons.
            this.CollectionModified += new CollectionModifiedHandler(collectionModified);

            // Bindings inside these elements resolve against this control's own properties.
            theGrid.DataContext = this;
            myItemsControl.DataContext = this;

            // A resource reference keeps the brush following the named resource when that resource
            // changes.
            this.SetResourceReference(ItemsBackgroundProperty, "purpleLightBodyColorDynamic");
            this.SetResourceReference(ItemsBorderBrushProperty, "glassButtonActiveColor");
            this.SetResourceReference(SelectedItemBackgroundProperty, "scrollSelectionDynamic");
            // These two brushes are fixed, so resource changes do not affect them.
            this.ItemsBackgroundInactiveSelected = new SolidColorBrush(Colors.LightGray);
            this.ItemsBackgroundInactiveNotSelected = new SolidColorBrush(Colors.DarkGray);
            // Set through the wrapper so that the stored value is a uint and PropertyChanged
            // fires.
            this.MinimumScrollIndex = 1;
        }
        #endregion (constructor)

        #region (public methods)
        /// <summary>
        /// Filling of the collection
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="collec"></param>
        public void fill<T>(ObservableCollection<T> collec)
        {
            // A new list is built, so Collection is replaced as a whole. Three elements get
            // indexes 1, 2 and 3, all visible, and an empty input assigns an empty collection.
            ObservableCollection<ScrollObject> myCollection = new ObservableCollection<ScrollObject>();

            uint i = 1;
            ScrollObject n;
            foreach (T p in collec)
            {
                n = new ScrollObject(p, i, true);
                myCollection.Add(n);
                i++;
            }

            this.Collection = myCollection;
        }
        #endregion (public methods)

        #region (private methods)
        /// <summary>
        /// Reaction on modifying the collection
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void collectionModified(object sender, EventArgs e)
        {
            // Going back to the first row first means that a shorter new list never starts past
            // its end.
            this.MinimumScrollIndex = 1;
            checkScrollButtons();
        }
        /// <summary>
        /// React on size changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void sizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Before layout ActualHeight is 0, which would give zero rows.
            if (this.ActualHeight != 0)
            {
                // Starts from the full height. checkScrollButtons then takes off the button strip
                // if a button shows and recomputes MaximumElementsDisplayed.
                ItemsMaxHeight = this.ActualHeight;
                MaximumElementsDisplayed = getMaxAvailableHeight();

                checkScrollButtons();
            }
        }
        /// <summary>
        /// Calculates the maximum availble height
        /// </summary>
        /// <returns></returns>
        private int getMaxAvailableHeight()
        {
            // A height of 330 gives 5.5, truncated to 5 rows.
            double heig = Math.Truncate(this.ActualHeight / 60);
            return Convert.ToInt32(heig);
        }
        /// <summary>
        /// Gets the scroll object from a given id
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ScrollObject getScrollObjectById(int id)
        {
            // Every item is scanned, so if two items share an id the last one wins. The int id is
            // compared with a uint in long, so a negative id never matches.
            ScrollObject retour = null;

            foreach (ScrollObject o in myItemsControl.Items)
            {
                if (o.myStackIndex == id)
                {
                    retour = o;
                }
            }

            if (retour == null)
            {
                // Thrown whenever no item matches, including when the list is empty.
                throw new Exception("ScrollObject id not found");
            }

            return retour;
        }
        /// <summary>
        /// Calculation of the visibility of the scroll buttons
        /// </summary>
        private void checkScrollButtons()
        {
            if (Collection != null)
            {
                // Starts from the total and subtracts hidden items, so 10 items with 2 hidden give
                // 8.
                nbVisible = Collection.Count;

                foreach (ScrollObject o in myItemsControl.Items)
                {
                    if (!o.isVisible)
                    {
                        nbVisible--;
                    }
                }

                // Count is int and MinimumScrollIndex is uint, so the subtraction is done in long
                // and cannot wrap. With 10 entries and a height of 300 (5 fit), index 1 gives 10 >
                // 5 and the down button shows. Index 6 shows the top button, so only 4 fit and
                // 5 > 4 keeps the down button shown.
                if (Collection.Count - (MinimumScrollIndex - 1) > (MinimumScrollIndex > 1 ? Math.Truncate((this.ActualHeight - scrollHeight.Height) / 60) : getMaxAvailableHeight()))
                {
                    downButton.Visibility = Visibility.Visible;
                }
                else
                {
                    downButton.Visibility = Visibility.Hidden;
                }
            }

            // This visibility depends only on the index, so it is set even when Collection is
            // null.
            if (MinimumScrollIndex > 1)
            {
                topButton.Visibility = Visibility.Visible;
            }
            else
            {
                topButton.Visibility = Visibility.Hidden;
            }

            // Before layout the height is left unchanged and keeps its earlier value.
            if (this.ActualHeight != 0)
            {
                if (downButton.Visibility == Visibility.Visible || topButton.Visibility == Visibility.Visible)
                {
                    ItemsMaxHeight = this.ActualHeight - scrollHeight.Height;
                }
                else
                {
                    ItemsMaxHeight = this.ActualHeight;
                }
            }

            // With ActualHeight 300 and a 60-unit strip, 240 / 60 gives 4 rows.
            double heig = Math.Truncate(ItemsMaxHeight / 60);
            MaximumElementsDisplayed = Convert.ToInt32(heig);
        }
        /// <summary>
        /// Selection of an item
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void itemClicked(object sender, RoutedEventArgs e)
        {
            try
            {
                // Either cast yields null for another sender type; the null dereference that
                // follows is caught below, so no event is raised.
                PlatinumItemButton p = sender as PlatinumItemButton;
                ScrollObject o = p.AttachedObject as ScrollObject;

                if (ItemSelected != null)
                {
                    // The handler receives the ScrollObject wrapper; the original element is in
                    // its myObject field.
                    ItemSelected(this, new ObjectEventArgs<ScrollObject>(o));
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Selects a given item
        /// </summary>
        /// <param name="o"></param>
        public void selectItem(ScrollObject o)
        {
            // Selects the item without scrolling.
            selectItem(o, false);
        }

        /// <summary>
        /// Select a given item and makes it visible (if false => may be out of the field of vision (CPU))
        /// </summary>
        /// <param name="o"></param>
        public void selectItem(ScrollObject o, bool makeItVisible)
        {
            // The selection is set before the range check, so an item outside the window is still
            // selected.
            this.Selection = o;
            // An entry outside the current window scrolls it, and that entry becomes the first
            // shown. With index 1, 5 displayed and entry 7, the index becomes 7. A null o throws
            // here when makeItVisible is true.
            if (makeItVisible && (o.myStackIndex > MaximumElementsDisplayed + (MinimumScrollIndex - 1) || o.myStackIndex < MinimumScrollIndex))
            {
                this.MinimumScrollIndex = o.myStackIndex;
                checkScrollButtons();
            }
        }


        private void downButton_Click(object sender, RoutedEventArgs e)
        {
            // There is no upper bound here. Once the remaining rows fit, checkScrollButtons hides
            // the down button, so it can no longer be clicked.
            this.MinimumScrollIndex++;
            checkScrollButtons();
        }

        private void topButton_Click(object sender, RoutedEventArgs e)
        {
            // Keeps the index at 1 or more; a uint at 0 would otherwise wrap to its maximum.
            if (MinimumScrollIndex > 1)
                MinimumScrollIndex--;
            checkScrollButtons();
        }
        #endregion (private methods)

    }
    #region (scrollObjects)

    /// <summary>
    /// The base class of the scroll objects
    /// </summary>
    public class ScrollObject
    {
        /// <summary>
        /// Position assigned by fill, starting at 1. getScrollObjectById and selectItem compare
        /// against it.
        /// </summary>
        public uint myStackIndex;
        /// <summary>
        /// The element from the collection that fill received.
        /// </summary>
        public object myObject;
        /// <summary>
        /// Items set to false are subtracted from nbVisible. fill always passes true.
        /// </summary>
        public bool isVisible = true;


        public ScrollObject(object attachedObject, uint index, bool visible)
        {
            myObject = attachedObject;
            myStackIndex = index;
            isVisible = visible;
        }
    }
    #endregion (scrollObjects)

    
}
