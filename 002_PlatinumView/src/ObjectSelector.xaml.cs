using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Collections.ObjectModel;

namespace PlatinumView
{
    /// <summary>
    /// Provide a graphical UI in order to select a single object in a collection.
    /// </summary>
    /// <typeparam name="T">The type of objects that the selector will manage.</typeparam>
    public abstract class ObjectSelector<T> : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Magnifier the Object selectd.
        /// </summary>
        public static readonly DependencyProperty SelectionProperty = DependencyProperty.Register("Selection", typeof(T), typeof(ObjectSelector<T>));
        /// <summary>
        /// Flow all the objects available by this selector.
        /// </summary>
        public static readonly DependencyProperty CollectionProperty = DependencyProperty.Register("Collection", typeof(ObservableCollection<T>), typeof(ObjectSelector<T>), new PropertyMetadata(OnCollectionPropertyChanged));
        /// <summary>
        /// Active this UI (true) or Not (false)
        /// </summary>
        public static readonly DependencyProperty ActiveProperty = DependencyProperty.Register("Active", typeof(bool), typeof(ObjectSelector<T>));

        /// <summary>
        /// Manipulate selecion.
        /// </summary>
        public T Selection
        {
            set
            {
                SetValue(SelectionProperty, value);
                onPropertyChanged("Selection");
            }
            get
            {
                // Each closed type ObjectSelector<T> registers its own properties. An unset
                // Selection returns default(T): null for reference types, zero values for value
                // types.
                return (T)GetValue(SelectionProperty);
            }
        }
        /// <summary>
        /// Manipulate collection.
        /// </summary>
        public ObservableCollection<T> Collection
        {
            set
            {
                SetValue(CollectionProperty, value);
            }
            get
            {
                return (ObservableCollection<T>)GetValue(CollectionProperty);
            }
        }
        /// <summary>
        /// Manipulate Active
        /// </summary>
        public bool Active
        {
            set
            {
                SetValue(ActiveProperty, value);
                onPropertyChanged("Active");
            }
            get
            {
                return (bool)GetValue(ActiveProperty);
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public ObjectSelector()
        {
            this.Loaded += new RoutedEventHandler(ObjectSelectorLoaded);
            //By default, selector is active
            Active = true;
        }

        private void ObjectSelectorLoaded(object sender, RoutedEventArgs e)
        {
        }

        private static void OnCollectionPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ObjectSelector<T> selector = (ObjectSelector<T>)d;
            selector.onPropertyChanged("Collection");
            //Callback CollectionModified to update the graphics
            if (selector.CollectionModified != null) selector.CollectionModified(selector, new EventArgs());
        }

        /// <summary>
        /// A handler to be called when collection is modified.
        /// </summary>
        /// <param name="sender">The emitter</param>
        /// <param name="e">A simple event</param>
        public delegate void CollectionModifiedHandler(object sender, EventArgs e);
        /// <summary>
        /// Call this event when collection managed by this selector is modified.
        /// </summary>
        public event CollectionModifiedHandler CollectionModified;
        /// <summary>
        /// Association the "PropertyChanged" event with the "onPropertyChanged" method.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// onPropertyChanged
        /// </summary>
        /// <param name="name">Property Name</param>
        protected void onPropertyChanged(string name)
        {
            // The handler list is read twice. A handler removed between the test and the call on
            // another thread would make this throw.
            if (PropertyChanged!=null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
