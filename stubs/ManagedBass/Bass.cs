// Stand-in for ManagedBass's Bass class over the native BASS audio library, which no registry
// serves (NuGet answers "no versions available" for ManagedBass) and which would need a sound card.
// Only the members BassPlayerService calls, with their real shapes and error codes. A file's length,
// rate and channels are read with TagLibSharp; play, pause and position run on a clock and nothing
// is heard; reaching the end fires the End syncs; the devices are "No sound", "Default" and the
// machine's sound cards from /proc/asound/cards. URL streams are in Bass.Url.cs.
using System.Diagnostics;
using System.Text.RegularExpressions;

namespace ManagedBass;

public static partial class Bass
{
    public const int DefaultDevice = -1;

    private static readonly object _gate = new();
    private static readonly Dictionary<int, Channel> _channels = [];
    private static readonly HashSet<int> _initialized = [];
    private static int _lastHandle = 0x10000;
    [ThreadStatic]
    private static Errors _lastError;

    public static Errors LastError => _lastError;

    /// <summary>
    /// The device later streams are made on; Init sets it.
    /// </summary>
    public static int CurrentDevice { get; set; }

    /// <summary>
    /// Only Device is used here. Frequency, Flags, Win and ClassID are ignored, whereas BASS takes
    /// Frequency as the output sample rate.
    /// </summary>
    public static bool Init(int Device = DefaultDevice, int Frequency = 44100, DeviceInitFlags Flags = DeviceInitFlags.Default, IntPtr Win = default, IntPtr ClassID = default)
    {
        if (Device == DefaultDevice)
        {
            Device = 1;
        }
        lock (_gate)
        {
            if (Device < 0 || Device >= ReadDevices().Count)
            {
                return Fail(Errors.Device);
            }
            if (!_initialized.Add(Device))
            {
                return Fail(Errors.Already);
            }
            CurrentDevice = Device;
            return Succeed();
        }
    }

    /// <summary>
    /// Frees the current device and its channels.
    /// </summary>
    public static bool Free()
    {
        lock (_gate)
        {
            if (!_initialized.Remove(CurrentDevice))
            {
                return Fail(Errors.Init);
            }
            foreach (var (handle, channel) in _channels.Where(entry => entry.Value.Device == CurrentDevice).ToList())
            {
                channel.Release();
                _channels.Remove(handle);
            }
            return Succeed();
        }
    }

    public static bool GetDeviceInfo(int Device, out DeviceInfo Info)
    {
        List<DeviceInfo> devices = ReadDevices();
        Info = default;
        if (Device < 0 || Device >= devices.Count)
        {
            return Fail(Errors.Device);
        }
        lock (_gate)
        {
            Info = devices[Device] with { IsInitialized = _initialized.Contains(Device) };
        }
        return Succeed();
    }

    /// <summary>
    /// Offset and Length are ignored, so the whole file is always measured, whereas BASS streams
    /// just that part of the file. Any format TagLib reads is accepted, FLAC among them, which BASS
    /// plays only with an add-on.
    /// </summary>
    public static int CreateStream(string File, long Offset = 0, long Length = 0, BassFlags Flags = BassFlags.Default)
    {
        lock (_gate)
        {
            if (!_initialized.Contains(CurrentDevice))
            {
                Fail(Errors.Init);
                return 0;
            }
        }

        double seconds;
        int rate, channels;
        try
        {
            using var file = TagLib.File.Create(File);
            seconds = file.Properties?.Duration.TotalSeconds ?? 0;
            rate = file.Properties?.AudioSampleRate ?? 0;
            channels = file.Properties?.AudioChannels ?? 0;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            Fail(Errors.FileOpen);
            return 0;
        }
        catch (Exception ex) when (ex is TagLib.UnsupportedFormatException or TagLib.CorruptFileException)
        {
            Fail(Errors.FileFormat);
            return 0;
        }
        if (seconds <= 0 || rate <= 0 || channels <= 0)
        {
            Fail(Errors.FileFormat);
            return 0;
        }

        // Decoded as 16-bit samples, as BASS does by default.
        int block = channels * 2;
        lock (_gate)
        {
            int handle = ++_lastHandle;
            // Of Flags only Decode is kept. Float still gives 2-byte samples, Loop does not
            // restart at the end, and AutoFree does not free the stream when it ends, whereas BASS
            // honours each of these.
            _channels[handle] = new Channel
            {
                Device = CurrentDevice,
                Decode = Flags.HasFlag(BassFlags.Decode),
                Block = block,
                BytesPerSecond = (long)rate * block,
                Length = (long)(seconds * rate) * block,
            };
            Succeed();
            return handle;
        }
    }

    public static bool StreamFree(int Handle)
    {
        lock (_gate)
        {
            if (!_channels.Remove(Handle, out Channel? channel))
            {
                return Fail(Errors.Handle);
            }
            channel.Release();
            return Succeed();
        }
    }

    public static bool ChannelPlay(int Handle, bool Restart = false)
    {
        lock (_gate)
        {
            if (Find(Handle) is not { } channel)
            {
                return false;
            }
            if (channel.Decode)
            {
                return Fail(Errors.Decode);
            }
            if (Restart)
            {
                channel.Position = 0;
            }
            if (channel.State != PlaybackState.Playing)
            {
                channel.State = PlaybackState.Playing;
                channel.Clock.Restart();
                ScheduleEnd(Handle, channel);
            }
            return Succeed();
        }
    }

    public static bool ChannelPause(int Handle)
    {
        lock (_gate)
        {
            if (Find(Handle) is not { } channel)
            {
                return false;
            }
            if (channel.State != PlaybackState.Playing)
            {
                return Fail(Errors.NotPlaying);
            }
            Halt(channel, PlaybackState.Paused);
            return Succeed();
        }
    }

    public static bool ChannelStop(int Handle)
    {
        lock (_gate)
        {
            if (Find(Handle) is not { } channel)
            {
                return false;
            }
            Halt(channel, PlaybackState.Stopped);
            return Succeed();
        }
    }

    public static PlaybackState ChannelIsActive(int Handle)
    {
        lock (_gate)
        {
            // A decoding channel is never played here, so it reads as Stopped, whereas BASS
            // reports a decoding channel as Playing until its data runs out.
            return Find(Handle)?.State ?? PlaybackState.Stopped;
        }
    }

    /// <summary>
    /// A live stream has no length.
    /// </summary>
    public static long ChannelGetLength(int Handle, PositionFlags Mode = PositionFlags.Bytes)
    {
        // Mode is not looked at, here or in ChannelGetPosition and ChannelSetPosition, so every
        // length and position is in bytes whatever unit is asked for.
        lock (_gate)
        {
            if (Find(Handle) is not { } channel)
            {
                return -1;
            }
            if (channel.Length < 0)
            {
                Fail(Errors.NotAvailable);
            }
            return channel.Length;
        }
    }

    public static long ChannelGetPosition(int Handle, PositionFlags Mode = PositionFlags.Bytes)
    {
        lock (_gate)
        {
            return Find(Handle) is { } channel ? channel.PositionNow() : -1;
        }
    }

    public static bool ChannelSetPosition(int Handle, long Position, PositionFlags Mode = PositionFlags.Bytes)
    {
        lock (_gate)
        {
            if (Find(Handle) is not { } channel)
            {
                return false;
            }
            if (channel.Length < 0)
            {
                return Fail(Errors.NotFile);
            }
            if (Position < 0 || Position > channel.Length)
            {
                return Fail(Errors.Position);
            }
            channel.Position = Position - Position % channel.Block;
            channel.Clock.Restart();
            if (channel.State == PlaybackState.Playing)
            {
                ScheduleEnd(Handle, channel);
            }
            return Succeed();
        }
    }

    public static double ChannelBytes2Seconds(int Handle, long Position)
    {
        lock (_gate)
        {
            return Find(Handle) is { } channel ? (double)Position / channel.BytesPerSecond : -1;
        }
    }

    public static long ChannelSeconds2Bytes(int Handle, double Position)
    {
        lock (_gate)
        {
            if (Find(Handle) is not { } channel)
            {
                return -1;
            }
            long bytes = (long)(Position * channel.BytesPerSecond);
            return bytes - bytes % channel.Block;
        }
    }

    /// <summary>
    /// Volume runs from 0 to 1; the stand-in keeps it, as there is nothing to hear.
    /// </summary>
    public static bool ChannelSetAttribute(int Handle, ChannelAttribute Attribute, double Value)
    {
        lock (_gate)
        {
            if (Find(Handle) is not { } channel)
            {
                return false;
            }
            // Attribute is not looked at, so pan, frequency or any other attribute also lands in
            // Volume, whereas BASS keeps each attribute apart.
            channel.Volume = Math.Max(0, Value);
            return Succeed();
        }
    }

    public static bool ChannelSetDevice(int Handle, int Device)
    {
        lock (_gate)
        {
            if (Find(Handle) is not { } channel)
            {
                return false;
            }
            if (!_initialized.Contains(Device))
            {
                return Fail(Errors.Init);
            }
            channel.Device = Device;
            return Succeed();
        }
    }

    /// <summary>
    /// Only End and MetadataReceived syncs; the procedure is called on a pool thread, as BASS calls
    /// it on its own.
    /// </summary>
    public static int ChannelSetSync(int Handle, SyncFlags Type, long Parameter, SyncProcedure Procedure, IntPtr User = default)
    {
        lock (_gate)
        {
            if (Find(Handle) is not { } channel)
            {
                return 0;
            }
            // Type must be exactly one of the two, so End combined with Mixtime or Onetime is
            // refused, whereas BASS accepts those flags. Parameter is not used.
            if (Type is not (SyncFlags.End or SyncFlags.MetadataReceived))
            {
                Fail(Errors.IllegalType);
                return 0;
            }
            int sync = ++_lastHandle;
            (Type == SyncFlags.End ? channel.EndSyncs : channel.MetaSyncs).Add((sync, Procedure, User));
            Succeed();
            return sync;
        }
    }

    private static Channel? Find(int handle)
    {
        if (_channels.TryGetValue(handle, out Channel? channel))
        {
            Succeed();
            return channel;
        }
        Fail(Errors.Handle);
        return null;
    }

    private static void Halt(Channel channel, PlaybackState state)
    {
        channel.Position = channel.PositionNow();
        channel.State = state;
        channel.EndTimer?.Dispose();
        channel.EndTimer = null;
    }

    /// <summary>
    /// Wakes when the clock reaches the end: the channel stops there and its End syncs run.
    /// </summary>
    private static void ScheduleEnd(int handle, Channel channel)
    {
        channel.EndTimer?.Dispose();
        if (channel.Length < 0)
        {
            // A live stream ends when its download does.
            return;
        }
        double remaining = (double)(channel.Length - channel.PositionNow()) / channel.BytesPerSecond;
        channel.EndTimer = new Timer(_ => Ended(handle, channel), null, TimeSpan.FromSeconds(Math.Max(0, remaining)), Timeout.InfiniteTimeSpan);
    }

    private static void Ended(int handle, Channel channel)
    {
        List<(int Sync, SyncProcedure Procedure, IntPtr User)> syncs;
        lock (_gate)
        {
            if (_channels.GetValueOrDefault(handle) != channel || channel.State != PlaybackState.Playing)
            {
                return;
            }
            if (channel.PositionNow() < channel.Length)
            {
                ScheduleEnd(handle, channel);
                return;
            }
            Halt(channel, PlaybackState.Stopped);
            syncs = [.. channel.EndSyncs];
        }
        Call(handle, syncs);
    }

    private static void Call(int handle, List<(int Sync, SyncProcedure Procedure, IntPtr User)> syncs)
    {
        foreach (var (sync, procedure, user) in syncs)
        {
            procedure(sync, handle, 0, user);
        }
    }

    private static bool Succeed()
    {
        _lastError = Errors.OK;
        return true;
    }

    private static bool Fail(Errors error)
    {
        _lastError = error;
        return false;
    }

    /// <summary>
    /// As BASS lists them on Linux: 0 is "No sound", 1 the system's default output, then one per
    /// sound card.
    /// </summary>
    private static List<DeviceInfo> ReadDevices()
    {
        List<DeviceInfo> devices =
        [
            new DeviceInfo { Name = "No sound", Driver = "", IsEnabled = true },
            new DeviceInfo { Name = "Default", Driver = "default", IsEnabled = true, IsDefault = true },
        ];
        try
        {
            // A card's line reads " 0 [PCH            ]: HDA-Intel - HDA Intel PCH".
            foreach (string line in File.ReadLines("/proc/asound/cards"))
            {
                if (CardLine().Match(line) is { Success: true } card)
                {
                    devices.Add(new DeviceInfo { Name = card.Groups[2].Value.Trim(), Driver = "hw:" + card.Groups[1].Value, IsEnabled = true });
                }
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // No sound cards.
        }
        return devices;
    }

    [GeneratedRegex(@"^\s*(\d+)\s+\[[^\]]*\]:.*? - (.*)$")]
    private static partial Regex CardLine();

    private sealed class Channel
    {
        public int Device { get; set; }
        public bool Decode { get; init; }
        public int Block { get; init; }
        public long BytesPerSecond { get; init; }
        /// <summary>
        /// -1 for a live stream.
        /// </summary>
        public long Length { get; init; }
        public PlaybackState State { get; set; }
        /// <summary>
        /// Where the clock last started from.
        /// </summary>
        public long Position { get; set; }
        public Stopwatch Clock { get; } = new();
        public double Volume { get; set; } = 1;
        public Timer? EndTimer { get; set; }
        public List<(int Sync, SyncProcedure Procedure, IntPtr User)> EndSyncs { get; } = [];
        public List<(int Sync, SyncProcedure Procedure, IntPtr User)> MetaSyncs { get; } = [];
        /// <summary>
        /// A URL stream's tags, in memory BASS owns until they change or the stream is freed.
        /// </summary>
        public Dictionary<TagType, IntPtr> Tags { get; } = [];
        public CancellationTokenSource? Download { get; init; }

        public long PositionNow()
        {
            if (State != PlaybackState.Playing)
            {
                return Position;
            }
            long played = (long)(Clock.Elapsed.TotalSeconds * BytesPerSecond);
            long position = Position + played - played % Block;
            return Length < 0 ? position : Math.Min(Length, position);
        }

        public void Release()
        {
            EndTimer?.Dispose();
            Download?.Cancel();
            foreach (IntPtr tag in Tags.Values)
            {
                System.Runtime.InteropServices.Marshal.FreeHGlobal(tag);
            }
            Tags.Clear();
        }
    }
}
