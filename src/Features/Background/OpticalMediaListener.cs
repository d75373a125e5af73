/*
 * Watches for removable drive changes and asks the library service to refresh its drive list. A
 * background thread runs one of two listeners: on Windows a hidden window receives device-change
 * messages, and on Linux a netlink socket receives kernel and udev uevents. Both paths filter for
 * optical or USB block-volume events and pass them to ScheduleRefresh, which debounces bursts with
 * a shared wave counter before calling RefreshComputerDrives twice. StopAsync sets the shared stop
 * flag, closes the window on Windows, and waits up to two seconds for the thread.
 */
using System.Runtime.InteropServices;
using LorsaLio.LocalSound.Features.Library;
namespace LorsaLio.LocalSound.Features.Background;
public class OpticalMediaListener : IHostedService
{
    /// <summary>
    /// Used by ScheduleRefresh: the first refresh runs 300 ms after the latest event, the second
    /// 1200 ms after that, so 1.5 s after the event in total.
    /// </summary>
    private const int DelayAfterEventMs = 300;
    private const int LabelRetryMs = 1200;
    private const uint WmDeviceChange = 0x0219;
    private const uint WmClose = 0x10;
    private const uint WmDestroy = 0x0002;
    private const int DbtDeviceArrival = 0x8000;
    private const int DbtDeviceRemoveComplete = 0x8004;
    private const int DbtDevtypVolume = 2;
    private const int DbtDevtypDeviceInterface = 5;
    private const int DbtfNet = 2;
    /// <summary>
    /// Flag value telling RegisterDeviceNotification that the recipient handle is a window.
    /// </summary>
    private const uint DeviceNotifyWindowHandle = 0;
    private static readonly Guid VolumeInterfaceGuid = new("53f5630d-b6bf-11d0-94f2-00a0c91efb8b");
    private const int AfNetlink = 16;
    private const int SockRaw = 3;
    private const int NetlinkKobjectUevent = 15;
    private const short PollIn = 0x0001;
    /// <summary>
    /// Bounds how long the Linux loop can go without checking the stop flag, well under the
    /// two-second join in StopAsync.
    /// </summary>
    private const int PollIntervalMs = 250;
    private const int EIntr = 4;
    private readonly ILogger<OpticalMediaListener> _logger;
    private readonly ILibraryService _libraryService;
    /// <summary>
    /// The delegate is kept in a field so it stays reachable for as long as native code holds the
    /// window procedure pointer made from it.
    /// </summary>
    private readonly WndProc _windowProc;
    private Thread? _thread;
    /// <summary>
    /// Stop flag, 0 or 1, read and written through Volatile because the listener thread and the
    /// refresh tasks read it.
    /// </summary>
    private int _stopping;
    /// <summary>
    /// Counter that each event increments; a pending refresh runs only if it still holds the latest
    /// value.
    /// </summary>
    private int _wave;
    /// <summary>
    /// Set only after the window and its notification setup exist; StopAsync reads it to post the
    /// close message.
    /// </summary>
    private nint _window;
    public OpticalMediaListener(ILogger<OpticalMediaListener> logger, ILibraryService libraryService)
    {
        _logger = logger;
        _libraryService = libraryService;
        _windowProc = WindowProc;
    }
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct WndClassEx
    {
        public uint cbSize;
        public uint style;
        public WndProc lpfnWndProc;
        public int cbClsExtra;
        public int cbWndExtra;
        public nint hInstance;
        public nint hIcon;
        public nint hCursor;
        public nint hbrBackground;
        public string? lpszMenuName;
        public string lpszClassName;
        public nint hIconSm;
    }
    private delegate nint WndProc(nint hWnd, uint msg, nint wParam, nint lParam);
    private struct MSG
    {
        public nint hwnd;
        public uint message;
        public nint wParam;
        public nint lParam;
        public uint time;
        public int x;
        public int y;
        public uint lPrivate;
    }
    [StructLayout(LayoutKind.Sequential)]
    private struct DevBroadcastDeviceInterface
    {
        public int Size;
        public int DeviceType;
        public int Reserved;
        public Guid ClassGuid;
        /// <summary>
        /// Stands in for the variable-length device name; the filter passes no name, so only the
        /// header fields matter.
        /// </summary>
        public short Name;
    }
    [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    private static extern ushort RegisterClassEx(ref WndClassEx lpwcx);
    [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    private static extern nint CreateWindowEx(uint dwExStyle, string lpClassName, string lpWindowName, uint dwStyle, int x, int y, int nWidth, int nHeight, nint hWndParent, nint hMenu, nint hInstance, nint lpParam);
    [DllImport("user32.dll")]
    private static extern int GetMessage(out MSG lpMsg, nint hWnd, uint wMsgFilterMin, uint wMsgFilterMax);
    [DllImport("user32.dll")]
    private static extern bool TranslateMessage(ref MSG lpMsg);
    [DllImport("user32.dll")]
    private static extern nint DispatchMessage(ref MSG lpMsg);
    [DllImport("user32.dll")]
    private static extern nint DefWindowProc(nint hWnd, uint msg, nint wParam, nint lParam);
    [DllImport("user32.dll")]
    private static extern bool PostMessage(nint hWnd, uint msg, nint wParam, nint lParam);
    [DllImport("user32.dll")]
    private static extern void PostQuitMessage(int nExitCode);
    [DllImport("user32.dll", EntryPoint = "RegisterDeviceNotificationW", SetLastError = true)]
    private static extern nint RegisterDeviceNotification(nint hRecipient, ref DevBroadcastDeviceInterface notificationFilter, uint flags);
    [DllImport("user32.dll")]
    private static extern bool UnregisterDeviceNotification(nint handle);
    [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
    private static extern nint GetModuleHandle(string? lpModuleName);
    [DllImport("libc", SetLastError = true)]
    private static extern int socket(int domain, int type, int protocol);
    [DllImport("libc", SetLastError = true)]
    private static extern int bind(int fd, ref SockAddrNetlink addr, int addrlen);
    [DllImport("libc", SetLastError = true)]
    private static extern nint recv(int fd, byte[] buffer, nuint length, int flags);
    [DllImport("libc", SetLastError = true)]
    private static extern int poll(ref PollFd fds, nuint nfds, int timeout);
    [DllImport("libc", SetLastError = true)]
    private static extern int close(int fd);
    private struct SockAddrNetlink
    {
        public ushort Family;
        public ushort Pad;
        public uint Pid;
        public uint Groups;
    }
    private struct PollFd
    {
        public int Fd;
        public short Events;
        public short Revents;
    }
    private int _netlinkFd = -1;
    /// <summary>
    /// Returns at once on every platform; the listener runs on its own background thread, so it
    /// does not keep the process alive.
    /// </summary>
    public Task StartAsync(CancellationToken cancellationToken)
    {
        if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows) && !RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
        {
            return Task.CompletedTask;
        }
        _thread = new Thread(Listen) { IsBackground = true, Name = "Optical media" };
        _thread.Start();
        return Task.CompletedTask;
    }
    public Task StopAsync(CancellationToken cancellationToken)
    {
        // Set before posting the close so that ListenWindows, if it has not yet stored its window,
        // sees the flag and closes itself.
        Volatile.Write(ref _stopping, 1);
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            var window = _window;
            if (window != nint.Zero)
            {
                // DefWindowProc turns WM_CLOSE into window destruction, WindowProc answers
                // WM_DESTROY with a quit message, and the message loop then ends.
                PostMessage(window, WmClose, nint.Zero, nint.Zero);
            }
        }
        _thread?.Join(TimeSpan.FromSeconds(2));
        return Task.CompletedTask;
    }
    /// <summary>
    /// Any exception from either listener is logged here, which ends the thread without reaching
    /// the host.
    /// </summary>
    private void Listen()
    {
        try
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                ListenWindows();
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                ListenLinux();
            }
        }
        catch (Exception exception)
        {
            _logger.LogWarning(exception, "Optical media listener stopped");
        }
    }
    private void ListenWindows()
    {
        var clazz = new WndClassEx
        {
            cbSize = (uint)Marshal.SizeOf<WndClassEx>(),
            lpfnWndProc = _windowProc,
            hInstance = GetModuleHandle(null),
            lpszClassName = "LocalSoundOpticalMedia"
        };
        const uint errorAlreadyExists = 1410;
        ushort atom = RegisterClassEx(ref clazz);
        // An already-registered class is accepted, so a second start in the same process reuses
        // the class instead of failing.
        if (atom == 0 && Marshal.GetLastWin32Error() != (int)errorAlreadyExists)
        {
            _logger.LogWarning("Could not register the optical media window: {Error}", Marshal.GetLastWin32Error());
            return;
        }
        const uint toolWindowNoActivate = 0x0800_0080;
        // Style 0, zero size and no parent give a top-level window that is never shown and exists
        // only to receive messages.
        var window = CreateWindowEx(toolWindowNoActivate, clazz.lpszClassName, clazz.lpszClassName, 0, 0, 0, 0, 0, nint.Zero, nint.Zero, clazz.hInstance, nint.Zero);
        if (window == nint.Zero)
        {
            _logger.LogWarning("Could not create the optical media window: {Error}", Marshal.GetLastWin32Error());
            return;
        }
        var filter = new DevBroadcastDeviceInterface
        {
            Size = Marshal.SizeOf<DevBroadcastDeviceInterface>(),
            DeviceType = DbtDevtypDeviceInterface,
            ClassGuid = VolumeInterfaceGuid
        };
        var registration = RegisterDeviceNotification(window, ref filter, DeviceNotifyWindowHandle);
        // A failed registration is only logged; the loop still runs, so any device-change messages
        // that reach the window are still handled.
        if (registration == nint.Zero)
        {
            _logger.LogWarning("Could not register for volume notifications: {Error}", Marshal.GetLastWin32Error());
        }
        _window = window;
        _logger.LogInformation("Listening for CD and USB insert and removal");
        // Covers a stop that came before _window was set, when StopAsync had no window to close.
        if (Volatile.Read(in _stopping) != 0)
        {
            PostMessage(window, WmClose, nint.Zero, nint.Zero);
        }
        // GetMessage returns 0 on the quit message and -1 on error, so both end the loop.
        while (GetMessage(out var message, nint.Zero, 0, 0) > 0)
        {
            TranslateMessage(ref message);
            DispatchMessage(ref message);
        }
        if (registration != nint.Zero)
        {
            UnregisterDeviceNotification(registration);
        }
    }
    private nint WindowProc(nint hWnd, uint msg, nint wParam, nint lParam)
    {
        // Each accepted event schedules a refresh; the optical flag decides whether the library
        // rescans optical media.
        if (msg == WmDeviceChange && IsHotplugVolume(wParam, lParam, out var optical))
        {
            _logger.LogInformation("Drive change: {Event}", wParam == DbtDeviceArrival ? "arrival" : "removal");
            ScheduleRefresh(optical);
        }
        if (msg == WmDestroy)
        {
            PostQuitMessage(0);
            return nint.Zero;
        }
        return DefWindowProc(hWnd, msg, wParam, lParam);
    }
    /// <summary>
    /// Reads the broadcast header at lParam: size at offset 0, type at offset 4. Device-interface
    /// events are accepted without inspection and leave optical false. Volume events need at least
    /// 16 bytes to hold the unit mask at offset 12. A read fault on the pointer returns false.
    /// </summary>
    private static bool IsHotplugVolume(nint wParam, nint lParam, out bool optical)
    {
        optical = false;
        switch (wParam)
        {
            case DbtDeviceArrival:
            case DbtDeviceRemoveComplete:
                if (lParam == nint.Zero)
                {
                    return false;
                }
                try
                {
                    int size = Marshal.ReadInt32(lParam, 0);
                    int type = Marshal.ReadInt32(lParam, 4);
                    if (type == DbtDevtypDeviceInterface)
                    {
                        return true;
                    }
                    if (size < 16 || type != DbtDevtypVolume)
                    {
                        return false;
                    }
                    // The flags field at offset 16 is read only when the size reaches 18 bytes;
                    // network volumes are skipped.
                    if (size >= 18 && (Marshal.ReadInt16(lParam, 16) & DbtfNet) != 0)
                    {
                        return false;
                    }
                    uint mask = (uint)Marshal.ReadInt32(lParam, 12);
                    if (mask == 0)
                    {
                        return false;
                    }
                    // Each set bit is a drive letter, bit 0 being A. For a mask of 0x10 only bit 4
                    // is set, so E: is checked, and optical becomes true if it is a CD-ROM drive.
                    // The result is true for any nonzero mask, optical or not.
                    for (int letter = 0; letter < 26; letter++)
                    {
                        if ((mask & (1 << letter)) != 0)
                        {
                            // A letter that DriveInfo rejects is skipped so the other letters are
                            // still checked.
                            try
                            {
                                char letterChar = (char)('A' + letter);
                                var drive = new DriveInfo($"{letterChar}:\\");
                                if (drive.DriveType == DriveType.CDRom)
                                {
                                    optical = true;
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
        }
        return false;
    }
    private void ListenLinux()
    {
        const int NetlinkGroupKernel = 1;
        const int NetlinkGroupUdev = 2;
        int socketNumber = socket(AfNetlink, SockRaw, NetlinkKobjectUevent);
        if (socketNumber < 0)
        {
            _logger.LogWarning("Could not open the udev socket: {Error}", Marshal.GetLastWin32Error());
            return;
        }
        // Group 1 is the kernel uevent group; group 2 carries udev's copy of each event, which adds
        // properties such as ID_CDROM. Pid 0 lets the kernel choose the port.
        var address = new SockAddrNetlink { Family = AfNetlink, Groups = NetlinkGroupKernel | NetlinkGroupUdev };
        if (bind(socketNumber, ref address, Marshal.SizeOf<SockAddrNetlink>()) < 0)
        {
            _logger.LogWarning("Could not bind the udev socket: {Error}", Marshal.GetLastWin32Error());
            close(socketNumber);
            return;
        }
        // Stored so CloseNetlink can find and close the socket.
        _netlinkFd = socketNumber;
        _logger.LogInformation("Listening for CD and USB insert and removal");
        // One receive reads at most 16 KB; the text is decoded from only the bytes received.
        var buffer = new byte[16 * 1024];
        var fd = new PollFd { Fd = socketNumber, Events = PollIn };
        while (Volatile.Read(in _stopping) == 0)
        {
            // Cleared on each pass so a result from the previous poll is not read again.
            fd.Revents = 0;
            int ready = poll(ref fd, 1, PollIntervalMs);
            if (ready == 0)
            {
                continue;
            }
            if (ready < 0)
            {
                int error = Marshal.GetLastWin32Error();
                // An interrupted poll is retried; any other poll error ends the loop and closes
                // the socket.
                if (error == EIntr)
                {
                    continue;
                }
                break;
            }
            // poll reported data, so this recv should not block; zero or an error ends the loop.
            nint count = recv(socketNumber, buffer, (nuint)buffer.Length, 0);
            if (count <= 0)
            {
                break;
            }
            string text = System.Text.Encoding.UTF8.GetString(buffer, 0, (int)count);
            // The optical test runs first, so an event that matches both tests schedules an
            // optical rescan.
            if (IsOpticalUevent(text))
            {
                ScheduleRefresh(rescanOptical: true);
            }
            else if (IsUsbUevent(text))
            {
                ScheduleRefresh(rescanOptical: false);
            }
        }
        CloseNetlink();
    }
    /// <summary>
    /// Needs three things anywhere in the message text: the block subsystem, a USB device path or
    /// USB bus property, and an add, remove or change action. Matching is ordinal substring search.
    /// </summary>
    private static bool IsUsbUevent(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return false;
        }
        if (!text.Contains("SUBSYSTEM=block", StringComparison.Ordinal))
        {
            return false;
        }
        if (!text.Contains("/usb", StringComparison.Ordinal) && !text.Contains("ID_BUS=usb", StringComparison.Ordinal))
        {
            return false;
        }
        return text.Contains("ACTION=add", StringComparison.Ordinal) || text.Contains("ACTION=remove", StringComparison.Ordinal) || text.Contains("ACTION=change", StringComparison.Ordinal);
    }
    private static bool IsOpticalUevent(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return false;
        }
        // A media-change marker alone is enough; otherwise the event must be a block event flagged
        // as a CD-ROM drive with an add, remove or change action.
        if (text.Contains("DISK_MEDIA_CHANGE=1", StringComparison.Ordinal))
        {
            return true;
        }
        return text.Contains("SUBSYSTEM=block", StringComparison.Ordinal)
            && text.Contains("ID_CDROM=1", StringComparison.Ordinal)
            && (text.Contains("ACTION=change", StringComparison.Ordinal) || text.Contains("ACTION=add", StringComparison.Ordinal) || text.Contains("ACTION=remove", StringComparison.Ordinal));
    }
    private void CloseNetlink()
    {
        // Swapping in -1 means a second call finds nothing and does not close the descriptor
        // twice.
        int fd = Interlocked.Exchange(ref _netlinkFd, -1);
        if (fd >= 0)
        {
            close(fd);
        }
    }
    /// <summary>
    /// Debounces bursts: each call takes a new wave number, and its task checks after each delay
    /// that no newer event has arrived. If three events arrive within 300 ms they take waves 1, 2
    /// and 3; only wave 3 refreshes, with its own rescanOptical value. A stop also cancels pending
    /// refreshes.
    /// </summary>
    private void ScheduleRefresh(bool rescanOptical)
    {
        int wave = Interlocked.Increment(ref _wave);
        _ = Task.Run(async () =>
        {
            try
            {
                await Task.Delay(DelayAfterEventMs);
                if (wave != Volatile.Read(in _wave) || Volatile.Read(in _stopping) != 0)
                {
                    return;
                }
                _libraryService.RefreshComputerDrives(rescanOptical);
                // The second refresh repeats the first after a further delay, unless a newer event
                // or a stop has come in.
                await Task.Delay(LabelRetryMs);
                if (wave != Volatile.Read(in _wave) || Volatile.Read(in _stopping) != 0)
                {
                    return;
                }
                _libraryService.RefreshComputerDrives(rescanOptical);
            }
            catch (Exception exception)
            {
                // Refresh failures run on a discarded task, so they are caught and logged here
                // rather than lost.
                _logger.LogWarning(exception, "Could not refresh drives");
            }
        });
    }
}
