/*
 * Exception that joins the caller's message with the LibVlc error text read at construction,
 * falling back to "VLC Exception" when LibVlc reports no error.
 */
using System;
using System.Runtime.InteropServices;

namespace PlatinumView
{
    class VlcException : Exception
    {
        protected string _err = null;
        private string message = "";
        public VlcException(string msg)
        {
            message = msg;
            IntPtr err = LibVlc.libvlc_errmsg();
            _err = (err == IntPtr.Zero) ? "VLC Exception" : Marshal.PtrToStringAnsi(err);
        }

        public override string Message
        {
            get
            {
                return message + " - " + _err;
            }
        }
    }
}
