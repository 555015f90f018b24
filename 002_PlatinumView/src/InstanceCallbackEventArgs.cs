/*
 * Event data telling a handler whether this is the first running instance and which command-line
 * arguments it received; both values can be set only through the internal constructor.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Threading;

namespace PlatinumView
{
    public class InstanceCallbackEventArgs : EventArgs
    {
        internal InstanceCallbackEventArgs(bool isFirstInstance, string[] commandLineArgs)
        {
            IsFirstInstance = isFirstInstance;
            CommandLineArgs = commandLineArgs;
        }

        public bool IsFirstInstance { get; private set; }
        public string[] CommandLineArgs { get; private set; }
    }
}
