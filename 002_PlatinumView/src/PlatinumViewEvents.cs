/*
 * Routed event argument classes that each carry one payload, set once by the constructor. Most
 * payload fields are readonly, so handlers can read them but not replace them. The base
 * RoutedEventArgs is built with no routed event attached. HashSetArgs differs: its field is
 * writable, and it keeps the caller's set instance itself, so changes a handler makes to the set
 * are seen by whoever raised the event.
 */
using System.Windows;
using System.Windows.Controls;

namespace PlatinumView
{
    #region Eventargs
    //Event arg containing an integer
    public class IntEventArgs : RoutedEventArgs
    {
        public readonly int myParam;

        public IntEventArgs(int num)
            : base()
        {
            myParam = num;
        }
    }

    //Event arg containing an encoder change
    public class EncoderEventArgs : RoutedEventArgs
    {
        public readonly int value;
        public readonly ushort axis;

        public EncoderEventArgs(int val, ushort ax)
            : base()
        {
            value = val;
            axis = ax;
        }
    }

    //Event arg containing aecfields change
    public class AECEventArgs : RoutedEventArgs
    {
        public readonly AECFields myParam;

        public AECEventArgs(bool left, bool center, bool right)
            : base()
        {
            // Each event gets its own AECFields built from the three flags, which are passed in
            // left, center, right order.
            myParam = new AECFields();
            myParam.leftAEC = left;
            myParam.rightAEC = right;
            myParam.centerAEC = center;
        }
    }

    //Event arg containing a boolean
    public class BoolEventArgs : RoutedEventArgs
    {
        public readonly bool myParam;

        public BoolEventArgs(bool param)
            : base()
        {
            myParam = param;
        }
    }

    //Event arg containing a generator error
    public class GeneratorErrorArgs : RoutedEventArgs
    {
        public readonly bool latching;
        public readonly string message;
        public GeneratorErrorArgs(string mes, bool latch)
            : base()
        {
            latching = latch;
            message = mes;
        }
    }

    //Event arg containing a CommandsPosition
    public class CommandsPositionEventArgs : RoutedEventArgs
    {
        public readonly CommandsPosition myParam;

        public CommandsPositionEventArgs(CommandsPosition param)
            : base()
        {
            myParam = param;
        }
    }

    //Event arg containing an exception
    public class ExceptionEventArgs : RoutedEventArgs
    {
        public readonly System.Exception ex;
        public ExceptionEventArgs(System.Exception e)
            : base()
        {
            ex = e;
        }
    }

    //Event arg containing a string
    public class StringEventArgs : RoutedEventArgs
    {
        public readonly string myParam;
        public StringEventArgs(string param)
            : base()
        {
            myParam = param;
        }
    }

    //Event arg containing an object
    public class ObjectEventArgs<T> : RoutedEventArgs
    {
        /// <summary>
        /// The payload type is chosen by whoever raises the event, and a handler must cast to the
        /// same ObjectEventArgs&lt;T&gt; to read it.
        /// </summary>
        public readonly T myParam;
        public ObjectEventArgs(T attached)
            : base()
        {
            myParam = attached;
        }
    }

    //Event arg containing a database update
    public class UpdateBDDEventArgs : RoutedEventArgs
    {
        public readonly object myNewObject;
        public readonly string myPreviousID;
        /// <summary>
        /// Pairs the updated object with the previous ID string; neither is checked, so either may
        /// be null.
        /// </summary>
        public UpdateBDDEventArgs(object wanted, string lastID) : base()
        {
            myNewObject = wanted;
            myPreviousID = lastID;
        }
    }

    //Event arg containing a hashset
    public class HashSetArgs<T> : RoutedEventArgs
    {
        /// <summary>
        /// Public and writable, unlike the other payload fields, and it holds the very set passed
        /// to the constructor.
        /// </summary>
        public System.Collections.Generic.HashSet<T> myParam;

        public HashSetArgs(System.Collections.Generic.HashSet<T> set)
            : base()
        {
            myParam = set;
        }
    }
    #endregion EventArgs
}
