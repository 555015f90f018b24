/*
 * Pairs a typed id with a resource path string in DBResource<T>, with subclasses for string, int
 * and WorkstationID ids, and observable collections for each kind. One subclass also carries a
 * brush.
 */
using System;
using System.Collections.ObjectModel;

namespace PlatinumView
{
    public class StringResources : ObservableCollection<StringResource>
    {
        public StringResources()
        { }
    }

    public class DBResource<T>
    {
        public T myId;
        public string myResourceId;

        // =========== METHODES
        public DBResource(T id, string path)
        {
            myId = id;
            myResourceId = path;
        }

        /// <summary>
        /// This overloads rather than overrides object.Equals, so collection lookups such as
        /// Contains still compare by reference, and only direct calls with a DBResource&lt;T&gt;
        /// argument use this field comparison.
        /// </summary>
        public bool Equals(DBResource<T> copy)
        {
            // Both the id and the path must match: IntResource(3, "a") equals IntResource(3, "a")
            // but not IntResource(3, "A"). A null id or a null argument throws.
            return ((myId.Equals(copy.myId)) && (myResourceId.Equals(copy.myResourceId)));
        }
    }

    public class StringResource : DBResource<string>
    {
        // =========== METHODES
        public StringResource(string s, string path)
          : base(s, path)
        { }
    }

    public class WorkstationIDResources : ObservableCollection<WorkstationIDResource>
    {
        public WorkstationIDResources()
        { }
    }

    public class WorkstationIDResource : DBResource<WorkstationID>
    {
        // =========== METHODES
        public WorkstationIDResource(WorkstationID id, string path)
          : base(id, path)
        { }
    }

    public class IntResources : ObservableCollection<IntResource>
    { }

    public class IntResource : DBResource<int>
    {
        public IntResource(int i, string path)
          : base(i, path)
        { }
    }

    public class StringColouredResources : StringResources
    { }

    /// <summary>
    /// The colour is not part of Equals, so two entries with the same text and path but different
    /// brushes compare equal.
    /// </summary>
    public class StringColouredResource : StringResource
    {
        public System.Windows.Media.SolidColorBrush myColor;

        public StringColouredResource(string s, string path, System.Windows.Media.SolidColorBrush color)
          : base(s, path)
        {
            myColor = color;
        }
    }

    public class DBResources<T> : ObservableCollection<DBResource<T>>
    {
        public DBResources()
        { }
    }
}
