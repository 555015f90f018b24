/*
 * Sequential-layout structs that native event payloads are marshaled into, with fields in
 * declaration order; each holds one changed value (time, title number, state or child pointer),
 * except the last, which holds two name pointers.
 */
using System;
using System.Runtime.InteropServices;

namespace PlatinumView
{
    #region structures
    [StructLayout(LayoutKind.Sequential)]
    public struct media_player_time_changed
    {
        public long new_time;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct media_player_title_changed
    {
        public int new_title;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct media_state_changed
    {
        public libvlc_state_t new_state;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct media_subitem_added
    {
        public IntPtr new_child;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct vlm_media_event
    {
        /// <summary>
        /// These stay raw pointers; marshaling does not turn them into managed strings.
        /// </summary>
        public IntPtr psz_media_name;
        public IntPtr psz_instance_name;
    }

    #endregion
}
