/*
 * Declares the raw Windows Runtime calls and interface layouts needed to publish playback state to
 * the system media transport controls. Class names are turned into HSTRINGs by HString and
 * resolved through RoActivateInstance or RoGetActivationFactory. Raw interface pointers become
 * runtime-callable wrappers through TakeObject, which releases the caller's reference. Methods
 * marked PreserveSig return HRESULTs, which callers pass to Check. The interfaces are mapped by
 * slot position, so each declaration order mirrors the native vtable.
 */
using System.Runtime.InteropServices;
using System.Runtime.Versioning;

namespace LorsaLio.LocalSound.Features.Background;

/// <summary>
/// The platform attribute makes the analyzer warn at any call site that is not guarded for Windows,
/// since combase.dll and shcore.dll exist only there.
/// </summary>
[SupportedOSPlatform("windows")]
internal static class SystemMediaNativeMethods
{
    /// <summary>
    /// Runtime class names used for activation; they must be spelled exactly, because lookup is by
    /// full namespace-qualified name.
    /// </summary>
    public const string SystemMediaTransportControlsClass = "Windows.Media.SystemMediaTransportControls";
    public const string TimelinePropertiesClass = "Windows.Media.SystemMediaTransportControlsTimelineProperties";
    public const string InMemoryRandomAccessStreamClass = "Windows.Storage.Streams.InMemoryRandomAccessStream";
    public const string RandomAccessStreamReferenceClass = "Windows.Storage.Streams.RandomAccessStreamReference";

    /// <summary>
    /// These IIDs are passed by ref to the native calls and must equal the Guid attributes on the
    /// matching interfaces below, or the returned pointer will not have the layout the wrapper
    /// expects.
    /// </summary>
    public static readonly Guid SystemMediaTransportControlsInteropId = new("ddb0472d-c911-4a1f-86d9-dc3d71a95f5a");
    public static readonly Guid SystemMediaTransportControlsId = new("99fa3ff4-1742-42a6-902e-087d41f965ec");
    public static readonly Guid TimelinePropertiesId = new("5125316a-c3a2-475b-8507-93534dc88f15");
    public static readonly Guid RandomAccessStreamId = new("905a0fe1-bc53-11df-8c49-001e4fc686da");
    public static readonly Guid RandomAccessStreamReferenceStaticsId = new("857309dc-3fbf-4e7d-986f-ef3b1a07a964");
    public static readonly Guid StreamId = new("0000000c-0000-0000-c000-000000000046");

    /// <summary>
    /// The length is in UTF-16 code units and must not exceed the string; on success the returned
    /// handle is owned by the caller and freed by WindowsDeleteString.
    /// </summary>
    [DllImport("combase.dll", CharSet = CharSet.Unicode)]
    public static extern int WindowsCreateString(string sourceString, int length, out IntPtr hstring);

    [DllImport("combase.dll")]
    public static extern int WindowsDeleteString(IntPtr hstring);

    [DllImport("combase.dll")]
    public static extern int RoGetActivationFactory(IntPtr activatableClassId, ref Guid iid, out IntPtr factory);

    [DllImport("combase.dll")]
    public static extern int RoActivateInstance(IntPtr activatableClassId, out IntPtr instance);

    /// <summary>
    /// Wraps a Windows Runtime stream in a classic COM stream of the requested interface, for code
    /// that expects that older stream type.
    /// </summary>
    [DllImport("shcore.dll")]
    public static extern int CreateStreamOverRandomAccessStream(IntPtr randomAccessStream, ref Guid iid, out IntPtr stream);

    /// <summary>
    /// The HString stays alive until the method returns, so the class name is valid for the whole
    /// native call. Statics such as CreateFromStream live on the factory, so this is how they are
    /// reached.
    /// </summary>
    public static T? GetActivationFactory<T>(string className, Guid iid)
    {
        using var hstring = new HString(className);
        Marshal.ThrowExceptionForHR(RoGetActivationFactory(hstring.Handle, ref iid, out var factory));
        return TakeObject<T>(factory);
    }

    /// <summary>
    /// The returned pointer carries a reference owned by the caller; it must be passed to
    /// TakeObject or released, or the instance leaks.
    /// </summary>
    public static IntPtr ActivateInstance(string className)
    {
        using var hstring = new HString(className);
        Marshal.ThrowExceptionForHR(RoActivateInstance(hstring.Handle, out var instance));
        return instance;
    }

    /// <summary>
    /// Takes ownership of one COM reference. GetObjectForIUnknown adds its own reference for the
    /// wrapper, so the incoming one is released: a pointer at count 1 goes to 2, then back to 1,
    /// held by the wrapper.
    /// </summary>
    public static T? TakeObject<T>(IntPtr pointer)
    {
        // A null pointer yields default (null for interface types) rather than an exception, so
        // callers must check the result.
        if (pointer == IntPtr.Zero)
        {
            return default;
        }

        try
        {
            return (T?)Marshal.GetObjectForIUnknown(pointer);
        }
        finally
        {
            // Runs in finally so the reference is dropped even when the cast to T throws
            // InvalidCastException.
            Marshal.Release(pointer);
        }
    }

    /// <summary>
    /// ThrowExceptionForHR throws only for failure codes; success codes such as S_OK and S_FALSE
    /// pass through silently.
    /// </summary>
    public static void Check(int result)
    {
        Marshal.ThrowExceptionForHR(result);
    }

    /// <summary>
    /// Owns one HSTRING handle for a using scope; its Handle is only valid until Dispose.
    /// </summary>
    public sealed class HString : IDisposable
    {
        public IntPtr Handle { get; private set; }

        public HString(string value)
        {
            // A null input becomes the empty string. A zero-length HSTRING is represented as a
            // null handle, which Dispose then skips.
            value ??= string.Empty;
            Marshal.ThrowExceptionForHR(WindowsCreateString(value, value.Length, out var handle));
            Handle = handle;
        }

        public void Dispose()
        {
            if (Handle != IntPtr.Zero)
            {
                WindowsDeleteString(Handle);
                // Zeroing the handle makes a second Dispose a no-op instead of deleting the string
                // twice.
                Handle = IntPtr.Zero;
            }
        }
    }

    /// <summary>
    /// Values follow declaration order from zero (Closed 0 to Paused 4) and are passed straight
    /// across as integers, so members must not be reordered.
    /// </summary>
    public enum MediaPlaybackStatus
    {
        Closed,
        Changing,
        Stopped,
        Playing,
        Paused
    }

    public enum MediaPlaybackType
    {
        Unknown,
        Music
    }

    /// <summary>
    /// Button codes arrive in the ButtonPressed event as integers: Play is 0, Next is 6, Previous
    /// is 7.
    /// </summary>
    public enum SystemMediaTransportControlsButton
    {
        Play,
        Pause,
        Stop,
        Record,
        FastForward,
        Rewind,
        Next,
        Previous
    }

    /// <summary>
    /// Interfaces are declared as IUnknown-based. The first three members hold the IInspectable
    /// slots so later methods land at the right vtable offsets. Their signatures are placeholders,
    /// kept only for their position.
    /// </summary>
    [ComImport]
    [Guid("ddb0472d-c911-4a1f-86d9-dc3d71a95f5a")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISystemMediaTransportControlsInterop
    {
        void GetIids();
        void GetRuntimeClassName();
        void GetTrustLevel();

        /// <summary>
        /// Takes a window handle and returns the transport controls bound to that window as a raw
        /// pointer for the requested IID, to be wrapped with TakeObject.
        /// </summary>
        [PreserveSig]
        int GetForWindow(IntPtr appWindow, ref Guid iid, out IntPtr mediaTransportControl);
    }

    [ComImport]
    [Guid("99fa3ff4-1742-42a6-902e-087d41f965ec")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISystemMediaTransportControls
    {
        void GetIids();
        void GetRuntimeClassName();
        void GetTrustLevel();

        /// <summary>
        /// PreserveSig returns the HRESULT instead of throwing, so each result should go through
        /// Check.
        /// </summary>
        [PreserveSig]
        int get_PlaybackStatus(out MediaPlaybackStatus value);

        [PreserveSig]
        int put_PlaybackStatus(MediaPlaybackStatus value);

        [PreserveSig]
        int get_DisplayUpdater(out IntPtr value);

        [PreserveSig]
        int get_SoundLevel(out int value);

        /// <summary>
        /// U1 marshals the one-byte Windows Runtime boolean; without it the default COM marshaling
        /// would use a wider type and corrupt the argument.
        /// </summary>
        [PreserveSig]
        int get_IsEnabled([MarshalAs(UnmanagedType.U1)] out bool value);

        [PreserveSig]
        int put_IsEnabled([MarshalAs(UnmanagedType.U1)] bool value);

        [PreserveSig]
        int get_IsPlayEnabled([MarshalAs(UnmanagedType.U1)] out bool value);

        [PreserveSig]
        int put_IsPlayEnabled([MarshalAs(UnmanagedType.U1)] bool value);

        [PreserveSig]
        int get_IsStopEnabled([MarshalAs(UnmanagedType.U1)] out bool value);

        [PreserveSig]
        int put_IsStopEnabled([MarshalAs(UnmanagedType.U1)] bool value);

        [PreserveSig]
        int get_IsPauseEnabled([MarshalAs(UnmanagedType.U1)] out bool value);

        [PreserveSig]
        int put_IsPauseEnabled([MarshalAs(UnmanagedType.U1)] bool value);

        [PreserveSig]
        int get_IsRecordEnabled([MarshalAs(UnmanagedType.U1)] out bool value);

        [PreserveSig]
        int put_IsRecordEnabled([MarshalAs(UnmanagedType.U1)] bool value);

        [PreserveSig]
        int get_IsFastForwardEnabled([MarshalAs(UnmanagedType.U1)] out bool value);

        [PreserveSig]
        int put_IsFastForwardEnabled([MarshalAs(UnmanagedType.U1)] bool value);

        [PreserveSig]
        int get_IsRewindEnabled([MarshalAs(UnmanagedType.U1)] out bool value);

        [PreserveSig]
        int put_IsRewindEnabled([MarshalAs(UnmanagedType.U1)] bool value);

        [PreserveSig]
        int get_IsPreviousEnabled([MarshalAs(UnmanagedType.U1)] out bool value);

        [PreserveSig]
        int put_IsPreviousEnabled([MarshalAs(UnmanagedType.U1)] bool value);

        [PreserveSig]
        int get_IsNextEnabled([MarshalAs(UnmanagedType.U1)] out bool value);

        [PreserveSig]
        int put_IsNextEnabled([MarshalAs(UnmanagedType.U1)] bool value);

        [PreserveSig]
        int get_IsChannelUpEnabled([MarshalAs(UnmanagedType.U1)] out bool value);

        [PreserveSig]
        int put_IsChannelUpEnabled([MarshalAs(UnmanagedType.U1)] bool value);

        [PreserveSig]
        int get_IsChannelDownEnabled([MarshalAs(UnmanagedType.U1)] out bool value);

        [PreserveSig]
        int put_IsChannelDownEnabled([MarshalAs(UnmanagedType.U1)] bool value);

        /// <summary>
        /// The handler is a pointer to a native delegate object. The returned token is the only way
        /// to detach it through remove_ButtonPressed.
        /// </summary>
        [PreserveSig]
        int add_ButtonPressed(IntPtr handler, out long token);

        [PreserveSig]
        int remove_ButtonPressed(long token);

        [PreserveSig]
        int add_PropertyChanged(IntPtr handler, out long token);

        [PreserveSig]
        int remove_PropertyChanged(long token);
    }

    /// <summary>
    /// Obtained from GetActivationFactory with RandomAccessStreamReferenceClass. CreateFromStream
    /// gives a reference that can be handed to put_Thumbnail.
    /// </summary>
    [ComImport]
    [Guid("857309dc-3fbf-4e7d-986f-ef3b1a07a964")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IRandomAccessStreamReferenceStatics
    {
        void GetIids();
        void GetRuntimeClassName();
        void GetTrustLevel();

        [PreserveSig]
        int CreateFromFile(IntPtr file, out IntPtr reference);

        [PreserveSig]
        int CreateFromUri(IntPtr uri, out IntPtr reference);

        [PreserveSig]
        int CreateFromStream(IntPtr stream, out IntPtr reference);
    }

    /// <summary>
    /// Implemented by the activated in-memory stream class. Size and positions are byte offsets as
    /// unsigned 64-bit values.
    /// </summary>
    [ComImport]
    [Guid("905a0fe1-bc53-11df-8c49-001e4fc686da")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IRandomAccessStream
    {
        void GetIids();
        void GetRuntimeClassName();
        void GetTrustLevel();

        [PreserveSig]
        int get_Size(out ulong value);

        [PreserveSig]
        int put_Size(ulong value);

        [PreserveSig]
        int GetInputStreamAt(ulong position, out IntPtr stream);

        [PreserveSig]
        int GetOutputStreamAt(ulong position, out IntPtr stream);

        [PreserveSig]
        int get_Position(out ulong value);

        [PreserveSig]
        int Seek(ulong position);
    }

    /// <summary>
    /// Reached through get_DisplayUpdater. Changes to type, thumbnail and music properties are not
    /// shown until Update is called, so Update comes last.
    /// </summary>
    [ComImport]
    [Guid("8abbc53e-fa55-4ecf-ad8e-c984e5dd1550")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISystemMediaTransportControlsDisplayUpdater
    {
        void GetIids();
        void GetRuntimeClassName();
        void GetTrustLevel();

        [PreserveSig]
        int get_Type(out MediaPlaybackType value);

        [PreserveSig]
        int put_Type(MediaPlaybackType value);

        [PreserveSig]
        int get_AppMediaId(out IntPtr value);

        /// <summary>
        /// String properties take and return HSTRING handles as IntPtr. The caller's HString must
        /// stay undisposed until the call returns.
        /// </summary>
        [PreserveSig]
        int put_AppMediaId(IntPtr value);

        [PreserveSig]
        int get_Thumbnail(out IntPtr value);

        [PreserveSig]
        int put_Thumbnail(IntPtr value);

        [PreserveSig]
        int get_MusicProperties(out IntPtr value);

        [PreserveSig]
        int get_VideoProperties(out IntPtr value);

        [PreserveSig]
        int get_ImageProperties(out IntPtr value);

        [PreserveSig]
        int CopyFromFileAsync(int type, IntPtr source, out IntPtr operation);

        [PreserveSig]
        int ClearAll();

        [PreserveSig]
        int Update();
    }

    /// <summary>
    /// Obtained through get_MusicProperties. Album title is on IMusicDisplayProperties2, which is
    /// reached by casting the same object.
    /// </summary>
    [ComImport]
    [Guid("6bbf0c59-d0a0-4d26-92a0-f978e1d18e7b")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMusicDisplayProperties
    {
        void GetIids();
        void GetRuntimeClassName();
        void GetTrustLevel();

        [PreserveSig]
        int get_Title(out IntPtr value);

        [PreserveSig]
        int put_Title(IntPtr value);

        [PreserveSig]
        int get_AlbumArtist(out IntPtr value);

        [PreserveSig]
        int put_AlbumArtist(IntPtr value);

        [PreserveSig]
        int get_Artist(out IntPtr value);

        [PreserveSig]
        int put_Artist(IntPtr value);
    }

    /// <summary>
    /// Times are 64-bit counts of 100-nanosecond ticks: 3 seconds is 30,000,000. The object takes
    /// effect only when passed to UpdateTimelineProperties.
    /// </summary>
    [ComImport]
    [Guid("5125316a-c3a2-475b-8507-93534dc88f15")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISystemMediaTransportControlsTimelineProperties
    {
        void GetIids();
        void GetRuntimeClassName();
        void GetTrustLevel();

        [PreserveSig]
        int get_StartTime(out long value);

        [PreserveSig]
        int put_StartTime(long value);

        [PreserveSig]
        int get_EndTime(out long value);

        [PreserveSig]
        int put_EndTime(long value);

        [PreserveSig]
        int get_MinSeekTime(out long value);

        [PreserveSig]
        int put_MinSeekTime(long value);

        [PreserveSig]
        int get_MaxSeekTime(out long value);

        [PreserveSig]
        int put_MaxSeekTime(long value);

        [PreserveSig]
        int get_Position(out long value);

        [PreserveSig]
        int put_Position(long value);
    }

    /// <summary>
    /// Delivered with the position-change event; the requested position uses the same
    /// 100-nanosecond tick unit as the timeline.
    /// </summary>
    [ComImport]
    [Guid("b4493f88-eb28-4961-9c14-335e44f3e125")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPlaybackPositionChangeRequestedEventArgs
    {
        void GetIids();
        void GetRuntimeClassName();
        void GetTrustLevel();

        [PreserveSig]
        int get_RequestedPlaybackPosition(out long value);
    }

    [ComImport]
    [Guid("b7f47116-a56f-4dc8-9e11-92031f4a87c2")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISystemMediaTransportControlsButtonPressedEventArgs
    {
        void GetIids();
        void GetRuntimeClassName();
        void GetTrustLevel();

        [PreserveSig]
        int get_Button(out SystemMediaTransportControlsButton value);
    }

    [ComImport]
    [Guid("00368462-97d3-44b9-b00f-008afcefaf18")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMusicDisplayProperties2
    {
        void GetIids();
        void GetRuntimeClassName();
        void GetTrustLevel();

        [PreserveSig]
        int get_AlbumTitle(out IntPtr value);

        [PreserveSig]
        int put_AlbumTitle(IntPtr value);
    }

    /// <summary>
    /// A second interface on the same controls object, reached by casting the wrapper rather than
    /// by a separate activation. AutoRepeatMode is passed as a plain integer.
    /// </summary>
    [ComImport]
    [Guid("ea98d2f6-7f3c-4af2-a586-72889808efb1")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISystemMediaTransportControls2
    {
        void GetIids();
        void GetRuntimeClassName();
        void GetTrustLevel();

        [PreserveSig]
        int get_AutoRepeatMode(out int value);

        [PreserveSig]
        int put_AutoRepeatMode(int value);

        [PreserveSig]
        int get_ShuffleEnabled([MarshalAs(UnmanagedType.U1)] out bool value);

        [PreserveSig]
        int put_ShuffleEnabled([MarshalAs(UnmanagedType.U1)] bool value);

        [PreserveSig]
        int get_PlaybackRate(out double value);

        [PreserveSig]
        int put_PlaybackRate(double value);

        /// <summary>
        /// Takes a raw pointer to a timeline properties object; the controls read its values during
        /// this call.
        /// </summary>
        [PreserveSig]
        int UpdateTimelineProperties(IntPtr timelineProperties);

        /// <summary>
        /// Pairs with remove_PlaybackPositionChangeRequested through the returned token, as with
        /// ButtonPressed.
        /// </summary>
        [PreserveSig]
        int add_PlaybackPositionChangeRequested(IntPtr handler, out long token);

        [PreserveSig]
        int remove_PlaybackPositionChangeRequested(long token);
    }
}
