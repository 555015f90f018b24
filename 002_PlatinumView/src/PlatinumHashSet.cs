/*
 * A HashSet that raises SetModified after each Add, Remove or Clear called through this type.
 */
namespace PlatinumView
{
    using System;
    using System.Collections.Generic;

    public class PlatinumHashSet<T> : HashSet<T>
    {
        public delegate void SetModifiedHandler(object sender, EventArgs e);
        
        public event SetModifiedHandler SetModified;

        /// <summary>
        /// These methods hide the base ones rather than override them, so calls through a
        /// HashSet&lt;T&gt; reference raise no event; the event fires even when nothing changed.
        /// </summary>
        public void Add(T toAdd)
        {
            base.Add(toAdd);
            if(SetModified != null)
                this.SetModified(this, new EventArgs()); 
        }

        public void Remove(T toRemove)
        {
            base.Remove(toRemove);
            if(SetModified != null)
               this.SetModified(this, new EventArgs()); 
        }

        public void Clear()
        {
            base.Clear();
            if(SetModified != null)
               this.SetModified(this, new EventArgs()); 
        }

        
    }
}
