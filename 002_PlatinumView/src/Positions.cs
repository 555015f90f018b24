/*
 * Defines the selectable positions as Position objects, each pairing an id of at least 1 with a
 * non-null resource key. Positions is an observable list that starts with two entries: id 1
 * "normalPosition" and id 2 "directWorkstation".
 */
using System;
using System.Collections.ObjectModel;

namespace PlatinumView
{
    public class Position
    {
        private int myId;
        private string myResourceKey;

        public Position(int id, string resourceKey)
        {
            // Ids start at 1, so 0 and negative values are rejected; duplicates are not checked.
            if (id < 1)
            {
                throw new Exception("Incorrect position id value");
            }
            // Only null is rejected; an empty key is accepted.
            if (resourceKey == null)
            {
                throw new Exception("Incorrect position image key");
            }

            myId = id;
            myResourceKey = resourceKey;
        }

        public int getPositionId()
        {
            return myId;
        }

        public string getPositionPath()
        {
            return myResourceKey;
        }

        /// <summary>
        /// A list control showing a Position without a template displays its resource key.
        /// </summary>
        public override string ToString()
        {
            return myResourceKey;
        }
    }

    public class Positions :ObservableCollection<Position>
    {
        public Positions() : base()
        {
            this.Add(new Position(1, "normalPosition"));
            this.Add(new Position(2, "directWorkstation"));
        }
    }
}
