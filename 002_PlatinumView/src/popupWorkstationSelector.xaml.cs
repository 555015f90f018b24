/*
 * Presents a workstation picker as a toggle button with a popup list, holding a current Selection
 * taken from Collection and a set of selectable ids. Callers fill it through one of the
 * connectToDB overloads, which set Collection first and then build or filter the selectable set.
 * changeSelectables then keeps Selection consistent, falling back to a shared empty placeholder
 * or, when Autoselect is on, to the first selectable item found by chooseSelectable. The item
 * click handler closes the popup and raises selectionChanged with the clicked id, while the
 * selection itself changes through selectById. Popup opening and closing are forwarded as events
 * carrying the control's Name, hiding the toggle button unchecks it and disabling it closes the
 * popup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.ComponentModel;

namespace PlatinumView
{
    /// <summary>
    /// Interaction logic for popupWorkstationSelector.xaml
    /// </summary>
    public partial class PopupWorkstationSelector : ObjectSelector<WorkstationIDResource>, INotifyPropertyChanged
    {
        /// <summary>
        /// Raised from itemClick with ObjectEventArgs carrying the clicked WorkstationID; Selection
        /// is not changed at that point.
        /// </summary>
        public event RoutedEventHandler selectionChanged;
        public event RoutedEventHandler popupOpens;
        /// <summary>
        /// Index into Collection of the item chosen by selectById; chooseSelectable sets it to 0.
        /// </summary>
        private int myIndex;
        public event RoutedEventHandler popupCloses;
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Copies the handler list to a local before the null check, so a handler removed between
        /// the check and the call cannot cause a null invocation.
        /// </summary>
        private void onPropertyChanged(string name)
        {
            var pc = this.PropertyChanged;
            if (pc != null)
                pc(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Ids of the Collection items that may be chosen; while it is null, chooseSelectable
        /// selects nothing.
        /// </summary>
        public static readonly DependencyProperty SelectionnablesProperty = DependencyProperty.Register("Selectionnables", typeof(HashSet<WorkstationID>), typeof(PopupWorkstationSelector));
        public HashSet<WorkstationID> Selectionnables
        {
            set 
            {
                // Each wrapper setter writes the dependency property and also raises
                // PropertyChanged; values set through bindings or SetValue directly bypass the
                // wrapper and raise no PropertyChanged.
                this.SetValue(SelectionnablesProperty, value);
                this.onPropertyChanged("Selectionnables");
            }
            get 
            {
                return (HashSet<WorkstationID>)this.GetValue(SelectionnablesProperty);
            }
        }

        public static readonly DependencyProperty CaptionVisibilityProperty = DependencyProperty.Register("CaptionVisibility", typeof(Visibility), typeof(PopupWorkstationSelector));
        public Visibility CaptionVisibility
        {
            set 
            {
                this.SetValue(CaptionVisibilityProperty, value);
                this.onPropertyChanged("CaptionVisibility");
            }
            get 
            {
                return (Visibility)this.GetValue(CaptionVisibilityProperty);
            }
        }

        public static readonly DependencyProperty DetailsVisibilityProperty = DependencyProperty.Register("DetailsVisibility", typeof(Visibility), typeof(PopupWorkstationSelector));
        public Visibility DetailsVisibility
        {
            set 
            {
                this.SetValue(DetailsVisibilityProperty, value);
                this.onPropertyChanged("DetailsVisibility");
            }
            get 
            {
                return (Visibility)this.GetValue(DetailsVisibilityProperty);
            }
        }

        /// <summary>
        /// Defaults to true, so connectToDB and changeSelectables pick the first selectable item
        /// unless this is turned off.
        /// </summary>
        public static readonly DependencyProperty AutoselectProperty = DependencyProperty.Register("Autoselect", typeof(bool), typeof(PopupWorkstationSelector), new PropertyMetadata(true));
        public bool Autoselect
        {
            set 
            {
                this.SetValue(AutoselectProperty, value);
                this.onPropertyChanged("Autoselect");
            }
            get 
            {
                return (bool)this.GetValue(AutoselectProperty);
            }
        }

        public static readonly DependencyProperty CaptionTextProperty = DependencyProperty.Register("CaptionText", typeof(String), typeof(PopupWorkstationSelector));
        public string CaptionText
        {
            set 
            {
                this.SetValue(CaptionTextProperty, value);
                this.onPropertyChanged("CaptionText");
            }
            get 
            {
                return (string)this.GetValue(CaptionTextProperty);
            }
        }

        public static readonly DependencyProperty ForbiddenProperty = DependencyProperty.Register("Forbidden", typeof(bool), typeof(PopupWorkstationSelector));
        public bool Forbidden
        {
            set 
            {
                this.SetValue(ForbiddenProperty, value);
                this.onPropertyChanged("Forbidden");
            }
            get 
            {
                return (bool)this.GetValue(ForbiddenProperty);
            }
        }

        /// <summary>
        /// Read in widgetLoaded, where Top or Bottom narrows the item list.
        /// </summary>
        public static readonly DependencyProperty PlacementPopupProperty = DependencyProperty.Register("PlacementPopup", typeof(PlacementMode), typeof(PopupWorkstationSelector));
        public PlacementMode PlacementPopup
        {
            set 
            {
                this.SetValue(PlacementPopupProperty, value);
                this.onPropertyChanged("PlacementPopup");
            }
            get 
            {
                return (PlacementMode)this.GetValue(PlacementPopupProperty);
            }
        }

        /// <summary>
        /// Shared placeholder with id (0,0) used as the nothing-selected value; changeSelectables
        /// detects it with Equals, and getEmptySelectionID hands its id to callers for comparison.
        /// </summary>
        private static WorkstationIDResource emptySelection = new WorkstationIDResource(new WorkstationID(0,0), "errorImage");

        public PopupWorkstationSelector()
        {
            // Assigned before InitializeComponent, so the placement already holds Right when the
            // XAML elements are created.
            this.PlacementPopup = PlacementMode.Right;
            InitializeComponent();
            // Each named element binds against this control, which makes its dependency properties
            // reachable from the XAML bindings.
            toggleButton.DataContext = this;
            popup.DataContext = this;
            defaultPatientImage.DataContext = this;
            myItemsControl.DataContext = this;
            captionContainer.DataContext = this;
            myCaption.DataContext = this;
            currentItemCaption.DataContext = this;
            topLine.DataContext = this;

            // Starts with no selectable set, the placeholder as Selection and an empty Collection,
            // so later methods do not meet a null Collection.
            this.Selectionnables = null;
            this.Selection = emptySelection;
            currentItemCaption.Content = Selection.myId;
            this.Collection = new WorkstationIDResources();
            // Hiding the toggle button unchecks it, see toggleButtonVisibilityChanged.
            toggleButton.IsVisibleChanged += new DependencyPropertyChangedEventHandler(toggleButtonVisibilityChanged);
        }

        private void toggleButtonVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // IsVisible is a bool property, so the new value unboxes directly; only the change to
            // hidden has an effect.
            bool visibility = (bool)e.NewValue;
            if (!visibility)
            {
                this.toggleButton.IsChecked = false;
            }
        }

        /// <summary>
        /// Makes every item of collection selectable. The id set is filled before Collection is
        /// replaced, and with Autoselect on and a non-empty collection chooseSelectable(0) then
        /// selects the first item, whose id is in the new set. collection must not be null; this
        /// overload has no explicit check and fails in the foreach.
        /// </summary>
        public void connectToDB(WorkstationIDResources collection)
        {
            this.Selectionnables = new HashSet<WorkstationID>();
            
            foreach (WorkstationIDResource res in collection)
            {
                this.Selectionnables.Add(res.myId);
            }

            this.Collection = collection;
            if (Collection.Count() > 0 && this.Autoselect)
            {
                chooseSelectable(0);
            }
        }

        public static WorkstationID getEmptySelectionID()
        {
            return emptySelection.myId;
        }

        /// <summary>
        /// Puts back the shared placeholder and shows its id in the caption; Selectionnables is
        /// left as it is.
        /// </summary>
        public void setEmptySelection()
        {
            Selection = emptySelection;
            currentItemCaption.Content = Selection.myId;
        }

        /// <summary>
        /// Null selectables are ignored. The new set is taken only if at least one of its ids
        /// occurs in Collection, and assigned only when its content differs, avoiding a redundant
        /// PropertyChanged; with no match the old set stays and the selection is cleared. Example:
        /// Collection holds A and B, selectables is {C}: no match, Selection becomes the
        /// placeholder, and with Autoselect on chooseSelectable(0) then runs against the old set.
        /// </summary>
        public void changeSelectables(HashSet<WorkstationID> selectables)
        {
            if (selectables != null)
            {
                bool changed = false;
                // Any single match sets changed; the outer loop keeps going over the remaining ids
                // but never resets it.
                foreach (WorkstationID a in selectables)
                {
                    foreach (WorkstationIDResource w in Collection)
                    {
                        if (w.myId.Equals(a))
                        {
                            changed = true;
                            break;
                        }
                        if (changed)
                            break;
                    }
                }
                if (changed)
                {
                    if (this.Selectionnables == null || !this.Selectionnables.SetEquals(selectables))
                    {
                        this.Selectionnables = selectables;
                    }
                }
                else
                    setEmptySelection();

                // Without Autoselect the current selection survives as long as its id is still in
                // Collection; membership in the selectable set is not checked here.
                if (!this.Autoselect)
                {
                    changed = false;
                    foreach (WorkstationIDResource w in Collection)
                    {
                        if (w.myId.Equals(Selection.myId))
                        {
                            changed = true;
                            break;
                        }
                    }
                    if (!changed)
                    {
                        setEmptySelection();
                    }
                }
                else
                {
                    // With Autoselect a real selection is kept; only the placeholder is replaced
                    // by the first selectable item.
                    if (Selection.Equals(emptySelection) && Collection.Count() > 0)
                    {
                        chooseSelectable(0);
                    }
                }
            }
        }

        /// <summary>
        /// Wraps each Workstation as a WorkstationIDResource of its id and resource id, keeping
        /// collection order, then defers to the resource overload.
        /// </summary>
        public void connectToDB(Workstations collection, HashSet<WorkstationID> selectables)
        {
            WorkstationIDResources resources = new WorkstationIDResources();
            WorkstationIDResource res;
            foreach (Workstation w in collection)
            {
                res = new WorkstationIDResource(w.myID, w.myResourceId);
                resources.Add(res);
            }
            connectToDB(resources, selectables);
        }


        /// <summary>
        /// Collection must be assigned before changeSelectables, which matches the selectable ids
        /// against it.
        /// </summary>
        public void connectToDB(WorkstationIDResources collection, HashSet<WorkstationID> selectables)
        {
            if (collection == null)
            {
                throw new Exception("DBResourceSelector is unable to initialize with null collection");
            }
            Collection = collection;
            changeSelectables(selectables);
        }

        /// <summary>
        /// Selects the item at index if it is selectable; otherwise scans forward, wrapping from
        /// the last item to the first, for the next selectable one and recurses on it, which then
        /// takes the first branch. Example with 3 items where only index 2 is selectable, starting
        /// at 0: index becomes 1, then 2, the loop stops, 2 differs from 0 and chooseSelectable(2)
        /// selects it. If nothing is selectable the scan comes back to start and the selection is
        /// left unchanged.
        /// </summary>
        private void chooseSelectable(int index)
        {
            // Any exception, such as ElementAt(0) on an empty Collection, is caught and ignored,
            // leaving the selection as it was.
            try
            {
                WorkstationIDResource pair = Collection.ElementAt(index);
                WorkstationID wsID = pair.myId;
                if (Selectionnables != null)
                    if (WorkstationID.Contains(Selectionnables, wsID))
                    {
                        myIndex = 0;
                        Selection = pair;
                        currentItemCaption.Content = Selection.myId;
                    }
                    else
                    {
                        int start = index;
                        do
                        {
                            if (index == Collection.Count() - 1)
                                index = 0;
                            else
                                index++;
                        } while (index != start && !WorkstationID.Contains(Selectionnables, Collection.ElementAt(index).myId));
                        if (index != start)
                            chooseSelectable(index);
                    }
            }
            catch (Exception) { }
        }

        private void itemClick(object sender, RoutedEventArgs e)
        {
            PlatinumItemButton obj = sender as PlatinumItemButton;
            WorkstationIDResource pair = (WorkstationIDResource)obj.AttachedObject;

            // The popup is closed before the event is raised, so handlers already see it closed.
            popup.IsOpen = false;

            if (selectionChanged != null)
                selectionChanged(this, new ObjectEventArgs<WorkstationID>(pair.myId));

        }

        /// <summary>
        /// Scans the whole Collection without stopping at a match, so with duplicate ids the last
        /// one wins; with no match Selection, myIndex and the caption keep their values.
        /// </summary>
        public void selectById(WorkstationID id)
        {
            for (int i = 0; i < this.Collection.Count; i++)
            {
                WorkstationIDResource ressource = Collection.ElementAt(i);
                WorkstationID itsId = ressource.myId;
                if (itsId.Equals(id))
                {
                    myIndex = i;
                    Selection = Collection.ElementAt(myIndex);
                    currentItemCaption.Content = Selection.myId;
                }
            }

        }

        /// <summary>
        /// Top or Bottom placement gives the item list a fixed width of 88; other placements keep
        /// its current width.
        /// </summary>
        private void widgetLoaded(object sender, RoutedEventArgs e)
        {
            if (this.PlacementPopup == PlacementMode.Top || this.PlacementPopup == PlacementMode.Bottom)
            {
                myItemsControl.Width = 88;
            }
        }
        private delegate void Refresh();
        /// <summary>
        /// Forwards the popup's Opened event with this control's Name, letting a handler shared by
        /// several selectors tell which one opened.
        /// </summary>
        private void popupOpened(object sender, EventArgs e)
        {
            if (popupOpens != null)
                popupOpens(this, new StringEventArgs(this.Name));
        }

        private void popupClosed(object sender, EventArgs e)
        {
            if (popupCloses != null)
                popupCloses(this, new StringEventArgs(this.Name));
        }

        /// <summary>
        /// Close popup, if its button is desactivated
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void toggleButtonEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            bool oldV = Convert.ToBoolean(e.OldValue);
            bool newV = Convert.ToBoolean(e.NewValue);
            if (newV != oldV)
            {
                if (!newV)
                {
                    popup.IsOpen = false;
                }
            }
        }
    }
}
