/*
 * Imports libvlc's C functions and wraps three of its handles, the instance, the media and the
 * player, in disposable classes. Create them in that order: a media is created from an instance
 * and a player from a media. Each wrapper owns one native reference and releases it once in
 * Dispose, then zeroes its Handle. The exception is a media returned by the player's Media getter,
 * which does not own its handle. libvlc_event_t mirrors the native event so that callbacks
 * attached through libvlc_event_attach can read their payload.
 */
using System;
using System.Runtime.InteropServices;

namespace PlatinumView
{
    /// <summary>
    /// Native entry points of libvlc (1.1 to 3.x) used by the camera player
    /// </summary>
    static class LibVlc
    {
        /// <summary>
        /// Every import uses Cdecl to match libvlc's C exports.
        /// </summary>
        const string lib = "libvlc";

        [DllImport(lib, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr libvlc_new(int argc, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPStr)] string[] argv);

        [DllImport(lib, CallingConvention = CallingConvention.Cdecl)]
        public static extern void libvlc_release(IntPtr instance);

        [DllImport(lib, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr libvlc_errmsg();

        [DllImport(lib, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr libvlc_media_new_location(IntPtr instance, [MarshalAs(UnmanagedType.LPStr)] string mrl);

        [DllImport(lib, CallingConvention = CallingConvention.Cdecl)]
        public static extern void libvlc_media_release(IntPtr media);

        [DllImport(lib, CallingConvention = CallingConvention.Cdecl)]
        public static extern libvlc_state_t libvlc_media_get_state(IntPtr media);

        [DllImport(lib, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr libvlc_media_player_new_from_media(IntPtr media);

        [DllImport(lib, CallingConvention = CallingConvention.Cdecl)]
        public static extern void libvlc_media_player_release(IntPtr player);

        [DllImport(lib, CallingConvention = CallingConvention.Cdecl)]
        public static extern void libvlc_media_player_set_media(IntPtr player, IntPtr media);

        [DllImport(lib, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr libvlc_media_player_get_media(IntPtr player);

        [DllImport(lib, CallingConvention = CallingConvention.Cdecl)]
        public static extern void libvlc_media_player_set_hwnd(IntPtr player, IntPtr drawable);

        [DllImport(lib, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr libvlc_media_player_get_hwnd(IntPtr player);

        /// <summary>
        /// libvlc returns 0 on success and -1 on failure; Play turns any nonzero result into a
        /// VlcException.
        /// </summary>
        [DllImport(lib, CallingConvention = CallingConvention.Cdecl)]
        public static extern int libvlc_media_player_play(IntPtr player);

        [DllImport(lib, CallingConvention = CallingConvention.Cdecl)]
        public static extern void libvlc_media_player_stop(IntPtr player);

        [DllImport(lib, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr libvlc_media_player_event_manager(IntPtr player);

        /// <summary>
        /// If the callback pointer comes from a delegate, that delegate must stay referenced until
        /// detach, or the collector frees it while native code can still call it. Detach takes the
        /// same type, callback and userData.
        /// </summary>
        [DllImport(lib, CallingConvention = CallingConvention.Cdecl)]
        public static extern int libvlc_event_attach(IntPtr manager, libvlc_event_e type, IntPtr callback, IntPtr userData);

        [DllImport(lib, CallingConvention = CallingConvention.Cdecl)]
        public static extern void libvlc_event_detach(IntPtr manager, libvlc_event_e type, IntPtr callback, IntPtr userData);
    }

    /// <summary>
    /// A libvlc instance, built with its command line arguments
    /// </summary>
    class VlcInstance : IDisposable
    {
        internal IntPtr Handle;

        public VlcInstance(string[] args)
        {
            Handle = LibVlc.libvlc_new(args.Length, args);
            if (Handle == IntPtr.Zero)
                throw new VlcException("Unable to create VLC instance");
        }

        public void Dispose()
        {
            // A second Dispose finds Zero and makes no native call.
            if (Handle != IntPtr.Zero)
                LibVlc.libvlc_release(Handle);
            Handle = IntPtr.Zero;
        }
    }

    /// <summary>
    /// A media (MRL) of an instance; a player keeps its own reference on the media it plays
    /// </summary>
    class VlcMedia : IDisposable
    {
        public IntPtr Handle;
        /// <summary>
        /// False for wrappers made by VlcMediaPlayer.Media, so their Dispose does not drop a
        /// reference they never took.
        /// </summary>
        private bool owned = true;

        public VlcMedia(VlcInstance instance, string mrl)
        {
            Handle = LibVlc.libvlc_media_new_location(instance.Handle, mrl);
            if (Handle == IntPtr.Zero)
                throw new VlcException("Unable to create VLC media " + mrl);
        }

        internal VlcMedia(IntPtr handle)
        {
            Handle = handle;
            owned = false;
        }

        public void Dispose()
        {
            if (owned && Handle != IntPtr.Zero)
                LibVlc.libvlc_media_release(Handle);
            Handle = IntPtr.Zero;
        }
    }

    /// <summary>
    /// A media player drawing into a window handle
    /// </summary>
    class VlcMediaPlayer : IDisposable
    {
        public IntPtr Handle;

        public VlcMediaPlayer(VlcMedia media)
        {
            // libvlc keeps its own reference on the media here, so the caller's VlcMedia can be
            // disposed once the player exists.
            Handle = LibVlc.libvlc_media_player_new_from_media(media.Handle);
            if (Handle == IntPtr.Zero)
                throw new VlcException("Unable to create VLC media player");
        }

        /// <summary>
        /// Takes a Win32 window handle; set it before Play so the video is drawn into that window.
        /// </summary>
        public IntPtr Drawable
        {
            get { return LibVlc.libvlc_media_player_get_hwnd(Handle); }
            set { LibVlc.libvlc_media_player_set_hwnd(Handle, value); }
        }

        /// <summary>
        /// The media the player holds (the returned object does not own it)
        /// </summary>
        public VlcMedia Media
        {
            get
            {
                IntPtr media = LibVlc.libvlc_media_player_get_media(Handle);
                if (media != IntPtr.Zero)
                    LibVlc.libvlc_media_release(media); // get_media adds a reference, the player keeps its own
                // With no media in the player the wrapper holds Zero, and its Dispose makes no
                // native call.
                return new VlcMedia(media);
            }
            // A null value throws NullReferenceException before any native call is made.
            set { LibVlc.libvlc_media_player_set_media(Handle, value.Handle); }
        }

        public void Play()
        {
            if (LibVlc.libvlc_media_player_play(Handle) != 0)
                throw new VlcException("Unable to play");
        }

        public void stop()
        {
            LibVlc.libvlc_media_player_stop(Handle);
        }

        public void Dispose()
        {
            if (Handle != IntPtr.Zero)
                LibVlc.libvlc_media_player_release(Handle);
            // Dispose does not call stop; it only drops this wrapper's reference to the player.
            Handle = IntPtr.Zero;
        }
    }

    /// <summary>
    /// Native libvlc_event_t: type, emitter, then the union of the payloads of VlcEvents.cs and NativeMediaPlayerMsg.cs
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct libvlc_event_t
    {
        /// <summary>
        /// The value of type decides which member of u holds the payload.
        /// </summary>
        public libvlc_event_e type;
        public IntPtr p_obj;
        public libvlc_event_u u;
    }

    /// <summary>
    /// Every member starts at offset 0 and overlaps the others; only the one matching
    /// libvlc_event_t.type holds meaningful bytes.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct libvlc_event_u
    {
        [FieldOffset(0)] public media_meta_changed media_meta_changed;
        [FieldOffset(0)] public media_subitem_added media_subitem_added;
        [FieldOffset(0)] public media_duration_changed media_duration_changed;
        [FieldOffset(0)] public media_parsed_changed media_parsed_changed;
        [FieldOffset(0)] public media_freed media_freed;
        [FieldOffset(0)] public media_state_changed media_state_changed;
        [FieldOffset(0)] public media_player_buffering media_player_buffering;
        [FieldOffset(0)] public media_player_position_changed media_player_position_changed;
        [FieldOffset(0)] public media_player_time_changed media_player_time_changed;
        [FieldOffset(0)] public media_player_title_changed media_player_title_changed;
        [FieldOffset(0)] public media_player_seekable_changed media_player_seekable_changed;
        [FieldOffset(0)] public media_player_pausable_changed media_player_pausable_changed;
        [FieldOffset(0)] public media_player_snapshot_taken media_player_snapshot_taken;
        [FieldOffset(0)] public media_player_length_changed media_player_length_changed;
        [FieldOffset(0)] public media_player_media_changed media_player_media_changed;
        [FieldOffset(0)] public media_list_item_added media_list_item_added;
        [FieldOffset(0)] public media_list_will_add_item media_list_will_add_item;
        [FieldOffset(0)] public media_list_item_deleted media_list_item_deleted;
        [FieldOffset(0)] public media_list_will_delete_item media_list_will_delete_item;
        [FieldOffset(0)] public media_list_player_next_item_set media_list_player_next_item_set;
        [FieldOffset(0)] public vlm_media_event vlm_media_event;
    }
}
