/*
 * A list box item that carries an arbitrary object beside its displayed content. It stores that
 * object in a dependency property and raises PropertyChanged when the CLR setter is used. Clone
 * builds a new item that refers to the same object and content.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

namespace PlatinumView
{
    public class PlatinumListBoxItem : ListBoxItem, ICloneable
    {
        #region public members

        public event PropertyChangedEventHandler PropertyChanged;
        void onPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));

            }
        }

        /// <summary>
        /// Defaults to null; values written straight through SetValue or a binding skip the setter
        /// and raise no PropertyChanged.
        /// </summary>
        public static readonly DependencyProperty AttachedObjectProperty =
            DependencyProperty.Register("AttachedObject", typeof(object),
            typeof(PlatinumListBoxItem), new FrameworkPropertyMetadata(null));

        public object AttachedObject
        {
            get { return this.GetValue(AttachedObjectProperty); }
            set
            {
                this.SetValue(AttachedObjectProperty, value);
                onPropertyChanged("AttachedObject");
            }
        }
        #endregion

        public object Clone()
        {
            object cloned = new object();

            // A shallow copy: both items refer to the same AttachedObject and Content instances.
            cloned = new PlatinumListBoxItem { AttachedObject = this.AttachedObject, Content = this.Content };

            return cloned;
        }
    }
}
