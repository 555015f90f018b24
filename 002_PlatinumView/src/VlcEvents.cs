/*
 * Declares managed mirrors of libvlc's native event codes, media metadata keys and player states,
 * the structs that carry each event's data, and the delegate type used as a native event callback.
 * The enum members must carry exactly the numbers the native library uses, so their order and
 * their explicit starting values matter. A method matching VlcEventHandlerDelegate receives an
 * event record by reference, along with the user data pointer that was supplied when it was
 * registered.
 */
namespace PlatinumView
{
    // ReSharper disable InconsistentNaming

    using System;
    using System.Runtime.InteropServices;

    #region Event enums

    /// <summary>
    /// Each group starts at a multiple of 0x100, and later members count up by one from there:
    /// libvlc_MediaPlayerNothingSpecial is 0x101, libvlc_MediaPlayerPlaying is 0x104 and
    /// libvlc_MediaPlayerLengthChanged is 0x111. Inserting or reordering a member shifts every
    /// later value in its group and breaks the match with the native codes.
    /// </summary>
    public enum libvlc_event_e
    {
        libvlc_MediaMetaChanged = 0,
        libvlc_MediaSubItemAdded = 1,
        libvlc_MediaDurationChanged = 2,
        libvlc_MediaParsedChanged = 3,
        libvlc_MediaFreed = 4,
        libvlc_MediaStateChanged = 5,

        /* Media instance */

        libvlc_MediaPlayerMediaChanged = 0x100,
        libvlc_MediaPlayerNothingSpecial,
        libvlc_MediaPlayerOpening,
        libvlc_MediaPlayerBuffering,
        libvlc_MediaPlayerPlaying,
        libvlc_MediaPlayerPaused,
        libvlc_MediaPlayerStopped,
        libvlc_MediaPlayerForward,
        libvlc_MediaPlayerBackward,
        libvlc_MediaPlayerEndReached,
        libvlc_MediaPlayerEncounteredError,
        libvlc_MediaPlayerTimeChanged,
        libvlc_MediaPlayerPositionChanged,
        libvlc_MediaPlayerSeekableChanged,
        libvlc_MediaPlayerPausableChanged,
        libvlc_MediaPlayerTitleChanged,
        libvlc_MediaPlayerSnapshotTaken,
        libvlc_MediaPlayerLengthChanged,

        /* Media instance list */

        libvlc_MediaListItemAdded = 0x200,
        libvlc_MediaListWillAddItem,
        libvlc_MediaListItemDeleted,
        libvlc_MediaListWillDeleteItem,

        /* Media list view */

        libvlc_MediaListViewItemAdded = 0x300,
        libvlc_MediaListViewWillAddItem,
        libvlc_MediaListViewItemDeleted,
        libvlc_MediaListViewWillDeleteItem,

        /* Media list player */

        libvlc_MediaListPlayerPlayed = 0x400,
        libvlc_MediaListPlayerNextItemSet,
        libvlc_MediaListPlayerStopped,

        /* Media discoverer */

        libvlc_MediaDiscovererStarted = 0x500,
        libvlc_MediaDiscovererEnded,


        /* VLM */

        libvlc_VlmMediaAdded = 0x600,
        libvlc_VlmMediaRemoved,
        libvlc_VlmMediaChanged,
        libvlc_VlmMediaInstanceStarted,
        libvlc_VlmMediaInstanceStopped,
        libvlc_VlmMediaInstanceStatusInit,
        libvlc_VlmMediaInstanceStatusOpening,
        libvlc_VlmMediaInstanceStatusPlaying,
        libvlc_VlmMediaInstanceStatusPause,
        libvlc_VlmMediaInstanceStatusEnd,
        libvlc_VlmMediaInstanceStatusError,
    };

    /// <summary>
    /// No member has an explicit value, so they number from 0 in order: libvlc_meta_Title is 0 and
    /// libvlc_meta_TrackID is 16.
    /// </summary>
    public enum libvlc_meta_t
    {
        libvlc_meta_Title,
        libvlc_meta_Artist,
        libvlc_meta_Genre,
        libvlc_meta_Copyright,
        libvlc_meta_Album,
        libvlc_meta_TrackNumber,
        libvlc_meta_Description,
        libvlc_meta_Rating,
        libvlc_meta_Date,
        libvlc_meta_Setting,
        libvlc_meta_URL,
        libvlc_meta_Language,
        libvlc_meta_NowPlaying,
        libvlc_meta_Publisher,
        libvlc_meta_EncodedBy,
        libvlc_meta_ArtworkURL,
        libvlc_meta_TrackID
    }

    /// <summary>
    /// libvlc_NothingSpecial is fixed at 0 and the rest follow in order, ending at libvlc_Error =
    /// 7.
    /// </summary>
    public enum libvlc_state_t
    {
        libvlc_NothingSpecial = 0,
        libvlc_Opening,
        libvlc_Buffering,
        libvlc_Playing,
        libvlc_Paused,
        libvlc_Stopped,
        libvlc_Ended,
        libvlc_Error
    }

    #endregion

    #region Event structures

    /// <summary>
    /// C# structs use sequential layout by default, so these payload types keep their fields in
    /// declared order. The field types must keep the same sizes as the native ones, so that data
    /// read from native memory lines up.
    /// </summary>
    public struct media_meta_changed
    {
        public libvlc_meta_t meta_type;
    }

    public struct media_freed
    {
        /// <summary>
        /// IntPtr fields hold native handles or pointers; they are opaque on the managed side.
        /// </summary>
        public IntPtr md;
    }

    public struct media_parsed_changed
    {
        public int new_status;
    }

    public struct media_player_media_changed
    {
        public IntPtr new_media;
    }

    public struct media_player_position_changed
    {
        /// <summary>
        /// Single is a 32-bit float, the same size as a native float.
        /// </summary>
        public Single new_position;
    }

    public struct media_player_seekable_changed
    {
        public int new_seekable;
    }

    public struct media_player_pausable_changed
    {
        public int new_pausable;
    }

    public struct media_player_snapshot_taken
    {
        public IntPtr psz_filename;
    }

    public struct media_player_length_changed
    {
        /// <summary>
        /// long is always 64 bits in C#, on every platform.
        /// </summary>
        public long new_length;
    }

    public struct media_list_item_added
    {
        /// <summary>
        /// The fully qualified System.IntPtr and System.Int32 are the same types as the IntPtr and
        /// Int32 used in the structs that follow.
        /// </summary>
        public System.IntPtr item;

        public System.Int32 index;
    }

    public struct media_list_will_add_item
    {
        public IntPtr item;

        public Int32 index;
    }

    public struct media_list_item_deleted
    {
        public IntPtr item;

        public Int32 index;
    }

    public struct media_list_will_delete_item
    {
        public IntPtr item;

        public Int32 index;
    }

    public struct media_list_player_next_item_set
    {
        public IntPtr item;
    }

    public struct media_duration_changed
    {
        public System.Int64 new_duration;
    }

    public struct media_player_buffering
    {
        public Single new_cache;
    }
    #endregion

    /// <summary>
    /// Cdecl tells the marshaller how native code calls this delegate. A delegate instance handed
    /// to native code must stay referenced from managed code for as long as it is registered.
    /// Otherwise the garbage collector may collect it, and a later callback would reach freed
    /// memory.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    delegate void VlcEventHandlerDelegate(ref libvlc_event_t libvlc_event, IntPtr userData);
}
