/*
 * Lets the user cycle through a list of exposure-mode strings, of which only those in a separate
 * selectable set can be picked. The list and the set arrive through connectToDB and
 * changeSelectables; the first selectable entry is chosen automatically while the selection still
 * holds its placeholder. A click does not change the selection itself: it finds the next
 * selectable entry, wrapping at the end, and raises exposureTechniqueChanged with it. The
 * displayed selection and the cycling position change only when selectById is called.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Collections.Generic;


namespace PlatinumView
{
    /// <summary>
    /// Logique d'interaction pour exposureModeSelector.xaml
    /// </summary>
    public partial class ExposureModeSelector : ObjectSelector<string>, INotifyPropertyChanged
    {
        #region private members

        private event PropertyChangedEventHandler PropertyChanged;
        private void onPropertyChanged(String name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Position of the current selection in Collection, the point from which a click starts
        /// searching.
        /// </summary>
        private int myIndex = 0;
        private HashSet<string> Selectionnables;
        /// <summary>
        /// Placeholder selection that marks "nothing chosen yet" for changeSelectables.
        /// </summary>
        private string emptySelection = "ERROR";
        #endregion private members

        public static readonly DependencyProperty CaptionVisibilityProperty = DependencyProperty.Register("CaptionVisibility", typeof(Visibility), typeof(ExposureModeSelector));

        public Visibility CaptionVisibility
        {
            get { return (Visibility)GetValue(CaptionVisibilityProperty); }
            set { SetValue(CaptionVisibilityProperty, value); onPropertyChanged("CaptionVisibility"); }
        }


        public event RoutedEventHandler exposureTechniqueChanged;

        public ExposureModeSelector()
        {
            InitializeComponent();
            this.Selection = emptySelection;
            this.Collection = new ObservableCollection<String>();

            this.exposureButton.DataContext = this;
            this.myCaption.DataContext = this;

            // topLine gets this control as DataContext so its border color can bind to the
            // control's properties.
            this.topLine.DataContext = this; // for border's color purpose
        }


        /// <summary>
        /// A null collection throws; selectables is passed on to changeSelectables.
        /// </summary>
        public void connectToDB(ObservableCollection<string> collection, HashSet<string> selectables)
        {
            if (collection == null)
            {
                throw new Exception("ExposureModeSelector is unable to initialize with null collection");
            }

            this.Collection = collection;
            this.changeSelectables(selectables);
        }

        public void changeSelectables(HashSet<string> selectables)
        {
            // An empty set is ignored and the previous selectable set stays in force.
            if (selectables.Count() > 0)
            {
                Selectionnables = selectables;
                // The Any check guarantees a selectable entry exists, so the wrap-around search in
                // chooseSelectable ends.
                if (this.Selection.Equals(emptySelection) && Collection.Any(selectables.Contains))
                {
                    this.chooseSelectable(0);
                }
            }
        }

        /// <summary>
        /// Tries index, then each following entry with wrap-around, and selects the first one found
        /// in Selectionnables.
        /// </summary>
        private void chooseSelectable(int index)
        {
            string choice = this.Collection.ElementAt(index);
            if (Selectionnables.Contains(choice))
            {
                myIndex = index;
                if (Selection != choice)
                    Selection = choice;
            }
            else
            {
                if (index == this.Collection.Count() - 1)//Garantit qu'on ne va pas en dehors des index possibles
                    index = 0;
                else
                    index++;
                chooseSelectable(index);
            }
        }

        private void exposureClicked(object sender, RoutedEventArgs e)
        {
            // Without any selectable entry the click does nothing, which also keeps the recursive
            // search from looping forever.
            if (Collection.Any(Selectionnables.Contains))
                selectNextItem(myIndex);
        }

        /// <summary>
        /// Starts just after index: with [A, B, C], selectable {A, C} and index 0, B is skipped and
        /// C is raised; from index 2 the search wraps to A.
        /// </summary>
        private void selectNextItem(int index)
        {
            //Ici on garantit qu'on ne va pas en dehors des index possibles
            if (index == this.Collection.Count() - 1)
                index = 0;
            else
                index++;

            string choice = this.Collection.ElementAt(index);
            if (Selectionnables.Contains(choice))
            {
                if (exposureTechniqueChanged != null)
                {
                    // If the current entry is the only selectable one, the search wraps back to it
                    // and raises the same choice again.
                    exposureTechniqueChanged(this, new StringEventArgs(choice));
                }
            }
            else
                selectNextItem(index);
        }

        /// <summary>
        /// When id occurs more than once, the last match wins; an unknown id changes nothing.
        /// </summary>
        public void selectById(string id)
        {
            for (int i = 0; i < Collection.Count; ++i)
            {
                string choice = Collection.ElementAt(i);
                if (choice.Equals(id))
                {
                    myIndex = i;
                    string newChoice = this.Collection.ElementAt(myIndex);
                    if (Selection != newChoice)
                    {
                        Selection = newChoice;
                    }
                }
            }
        }
    }
}
