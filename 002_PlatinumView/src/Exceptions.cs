using Npgsql;
using System;
using System.Collections.Concurrent;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;

namespace PlatinumView
{
    #region Exception

    //Exception thrown when DB error occured (disk full, or no file written)
    class DBException : Exception
    {
        /// <summary>
        /// Constructs an Exception for DBException
        /// </summary>
        /// <param name="message">The exception message</param>
        public DBException(string message)
            : base(message)
        {
        }
    }

    //Exception thrown invalid SQL script
    class InvalidDBScriptException : Exception
    {
        /// <summary>
        /// Constructs an Exception for DBException
        /// </summary>
        /// <param name="message">The exception message</param>
        public InvalidDBScriptException(string message)
            : base(message)
        {
        }
    }

    //Exception thrown when the application is shut down
    class ShutdownException : Exception { }
    #endregion Exception

}
