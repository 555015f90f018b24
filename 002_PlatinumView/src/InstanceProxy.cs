using System;
using System.Security.Permissions;

namespace PlatinumView
{
    /// <summary>
    /// Every caller up the stack needs full trust; derives from MarshalByRefObject so it can be
    /// reached across application domain boundaries.
    /// </summary>
    [Serializable, PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    class InstanceProxy : MarshalByRefObject
    {
        public static bool IsFirstInstance { get; internal set; }
        public static string[] CommandLineArgs { get; internal set; }
        /// <summary>
        /// Both values are stored in static properties and overwrite whatever was stored before.
        /// An instance method, so a later instance can call it through the remoting proxy.
        /// </summary>
        public void SetCommandLineArgs(bool isFirstInstance, string[] commandLineArgs)
        {
            IsFirstInstance = isFirstInstance;
            CommandLineArgs = commandLineArgs;
        }
    }
}
