/*
 * A LinkedList with a cursor kept as an integer index, so callers can step through the elements,
 * jump to a random or a given element and read the current one. The cursor starts at 0, and failed
 * moves clamp it rather than wrap. Adding or removing nodes through the base class does not adjust
 * it. Each getCurrent walks the list with ElementAt, so reading costs time proportional to the
 * index.
 */
using System.Linq;
namespace PlatinumView
{
    public class PlatinumLinkedList<T> : System.Collections.Generic.LinkedList<T>
    {
        int myCurrentIndex;
        System.Random random = new System.Random();

        public PlatinumLinkedList()
            : base()
        { }
       
        public PlatinumLinkedList(System.Collections.Generic.LinkedList<T> list)
            : base(list)
        { }

        public PlatinumLinkedList(System.Collections.Generic.HashSet<T> list)
            : base(list)
        { }



        public T getCurrent()
        {
            // An empty list throws here, but an index left beyond the end by removals fails inside
            // ElementAt instead.
            if (this.Count() > 0)
                return this.ElementAt(myCurrentIndex);
            else
                throw new System.Exception("Could not return current element of an empty PlatinumLinkedList<T>");
        }

        public bool hasNext()
        {
            // On an empty list, Count() - 1 is -1, so this returns false.
            return (myCurrentIndex < (this.Count() - 1));
        }

        public bool moveNext()
        {
            // The cursor is incremented first and restored if it passes the end, so a failed move
            // leaves it on the last element.
            myCurrentIndex++;
            if (this.Count() > myCurrentIndex)
            {
                return true;
            }
            else
            {
                myCurrentIndex--;
                return false;
            }
        }
        public void randomMove()
        {
            // The upper bound is exclusive, giving an index from 0 to Count - 1; an empty list
            // gives 0.
            myCurrentIndex = random.Next(0, this.Count());
        }

        public void moveFirst()
        {          
            myCurrentIndex = 0;            
        }

        public bool movePrevious()
        {
            myCurrentIndex--;
            if (myCurrentIndex < 0)
            {
                myCurrentIndex = 0;
                return false;
            }
            return true;
        }

        public bool selectElement(T element)
        {
            int index = 0;
            foreach (T ele in this)
            {
                // The first match wins. Equals is called on the stored element, so a null stored
                // before the match throws.
                if (ele.Equals(element))
                {
                    myCurrentIndex = index;
                    return true;
                }

                index++;
            }
            return false;
        }

        public void selectFirst()
        {
            myCurrentIndex = 0;
        }


        /// <summary>
        /// Throws on an empty list, through getCurrent.
        /// </summary>
        public override string ToString()
        {
            return getCurrent() + "";
        }

    }
}
