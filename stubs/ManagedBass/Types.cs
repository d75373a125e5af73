// Stand-in for the ManagedBass package's types (enums, DeviceInfo, SyncProcedure): only the members
// that BassPlayerService uses, with ManagedBass's names and the native BASS values.
namespace ManagedBass;

public enum Errors
{
    Unknown = -1,
    OK = 0,
    FileOpen = 2,
    Handle = 5,
    Position = 7,
    Init = 8,
    Already = 14,
    IllegalType = 19,
    Device = 23,
    NotPlaying = 24,
    NotFile = 27,
    NotAvailable = 37,
    Decode = 38,
    Timeout = 40,
    FileFormat = 41,
}

[Flags]
public enum BassFlags
{
    Default = 0,
    Decode = 0x200000,
}

[Flags]
public enum DeviceInitFlags
{
    Default = 0,
}

public enum PositionFlags
{
    Bytes = 0,
}

[Flags]
public enum SyncFlags
{
    End = 2,
    MetadataReceived = 4,
}

public enum TagType
{
    HTTP = 3,
    ICY = 4,
    META = 5,
}

public enum ChannelAttribute
{
    Volume = 2,
}

public enum PlaybackState
{
    Stopped = 0,
    Playing = 1,
    Stalled = 2,
    Paused = 3,
}

public delegate void SyncProcedure(int Handle, int Channel, int Data, IntPtr User);

public delegate void DownloadProcedure(IntPtr Buffer, int Length, IntPtr User);

public struct DeviceInfo
{
    public string Name { get; init; }

    /// <summary>
    /// On Linux the ALSA name, e.g. "default" or "hw:0".
    /// </summary>
    public string Driver { get; init; }

    public bool IsEnabled { get; init; }

    public bool IsDefault { get; init; }

    public bool IsInitialized { get; init; }
}
