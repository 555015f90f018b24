/*
 * Drops every mouse message still queued for the calling thread, for any of its windows since the
 * handle passed is null: FlushMouseMessages asks Win32 PeekMessage for the mouse message range
 * with PM_REMOVE, and the MSG it fills is discarded.
 */
using System;
using System.Runtime.InteropServices;

namespace PlatinumView
{
    /// <summary>
    /// Removes the mouse messages waiting in the UI thread's queue (Win32 PeekMessage)
    /// </summary>
    public static class PeekMessages
    {
        private const uint WM_MOUSEFIRST = 0x0200;
        private const uint WM_MOUSELAST = 0x020E;
        private const uint PM_REMOVE = 0x0001;

        [StructLayout(LayoutKind.Sequential)]
        private struct MSG
        {
            public IntPtr hwnd;
            public uint message;
            public IntPtr wParam;
            public IntPtr lParam;
            public uint time;
            public int ptX;
            public int ptY;
        }

        [DllImport("user32.dll")]
        private static extern bool PeekMessage(out MSG lpMsg, IntPtr hWnd, uint wMsgFilterMin, uint wMsgFilterMax, uint wRemoveMsg);

        public static void FlushMouseMessages()
        {
            MSG msg;
            // Each call removes one message; false means none in the range remains, which ends the
            // loop.
            while (PeekMessage(out msg, IntPtr.Zero, WM_MOUSEFIRST, WM_MOUSELAST, PM_REMOVE))
            {
            }
        }
    }
}
