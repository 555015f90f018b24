/*
 * Lazily creates one shared ProtocolImplementation on the first read of Instance and returns that
 * same object on every later read.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace PlatinumView
{
    public partial class ProtocolImplementation
    {
        #region properties

        public static ProtocolImplementation Instance
        {
            get
            {
                // The unlocked check lets reads skip the lock once theInstance is set.
                if (theInstance == null)
                    lock (locker)
                    {
                        // Rechecked under the lock because another thread may have created the
                        // instance meanwhile, which would otherwise produce a second object.
                        if (theInstance == null)
                            theInstance = new ProtocolImplementation();
                    }
                return theInstance;
            }
        }
     
        #endregion

    }// class Protocol Implementation

}
