using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Threading;
using LorsaLio.LocalSound.Features.Distribution;
using LorsaLio.LocalSound.Features.ExceptionHandler;
using LorsaLio.LocalSound.Features.Library;
using LorsaLio.LocalSound.Features.Misc;
using LorsaLio.LocalSound.Features.MultiLanguage;
using LorsaLio.LocalSound.Features.Status;
using LorsaLio.LocalSound.Features.Themes;
using LorsaLio.LocalSound.Features.UserSettings;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Photino.NET;

namespace LorsaLio.LocalSound.Features.Background
{
    public class PhotinoAppWindow : INativeDialogService, IAppWindow, IUpdatePrompt
    {
        private readonly ILogger _logger;
        private readonly IExceptionHandlerService _exceptionHandlerService;
        private readonly IHostApplicationLifetime _hostApplicationLifetime;
        private readonly IUserSettingsService _userSettingsService;
        private readonly Features.Themes.IThemesService _themesService;
        private readonly Misc.LoopbackSession _loopbackSession;
        private readonly IServiceProvider _serviceProvider;
        private PhotinoWindow? _photinoWindow;
        /// <summary>
        /// This is 0 until shutdown is first requested, then 1, and only ever set through
        /// Interlocked.
        /// </summary>
        private int _shutdownStarted;
        private int _contentReady;
        private readonly SplashWatchdog _splashWatchdog = new(SplashWatchdog.DefaultTimeout);

        // Whether the window can be kept on top; constant for a process, so it's probed once rather
        // than on every show.
        private readonly bool _canPin = MiniPlayerWindow.CanPin();

        // Resizes arrive as a tracker runs; only the one where the drag ends is the size to keep
        // (same as the main window's geometry).
        private const int MiniPlayerGeometryDelayMs = 250;
        private readonly Timer _miniPlayerGeometryTimer;
        private readonly object _miniPlayerGeometryLock = new();
        private Size? _miniPlayerPendingSize;
        private Point? _miniPlayerPendingLocation;
        /// <summary>
        /// These are written from the native window handlers and read on the timer and pool
        /// threads.
        /// </summary>
        private volatile bool _windowMaximized;
        private volatile bool _windowMinimized;

        // The DPI the minimum size was last figured at, watched while in the mini player.
        private uint _miniPlayerMinimumDpi;

        public PhotinoAppWindow(ILogger<PhotinoAppWindow> logger, IExceptionHandlerService exceptionHandlerService,
            IHostApplicationLifetime hostApplicationLifetime, IUserSettingsService userSettingsService,
            Features.Themes.IThemesService themesService, LoopbackSession loopbackSession, IServiceProvider serviceProvider)
        {
            _logger = logger;
            _exceptionHandlerService = exceptionHandlerService;
            _hostApplicationLifetime = hostApplicationLifetime;
            _userSettingsService = userSettingsService;
            _themesService = themesService;
            _loopbackSession = loopbackSession;
            _serviceProvider = serviceProvider;
            // The timer is created stopped and only armed by TrackMiniPlayerGeometry.
            _miniPlayerGeometryTimer = new Timer(_ => StorePendingMiniPlayerGeometry(), null, Timeout.Infinite, Timeout.Infinite);
        }

        public void Run()
        {
            //Link addresses are not shown in a status bar of the window.
            var statusBarHideFailure = WebViewStatusBar.Disable();
            if (statusBarHideFailure is not null)
                _logger.LogWarning("Couldn't hide link addresses in the window: {Error}", statusBarHideFailure);

            string exeFolder = AppContext.BaseDirectory;
            string iconFile = Path.Combine(exeFolder, RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? "LocalSound.ico" : "LocalSound_256.png");
            UserSettings.UserSettings userSettings = _userSettingsService.UserSettings;
            bool miniPlayer = userSettings.MiniPlayer;
            // Maximized and minimized states are restored only for the normal window; the mini
            // player always opens restored.
            _windowMaximized = !miniPlayer && userSettings.WindowState == WindowState.Maximized;
            _windowMinimized = !miniPlayer && userSettings.WindowState == WindowState.Minimized;
            PhotinoWindow photinoWindow;
            try
            {
            photinoWindow = new PhotinoWindow()
                .SetLogVerbosity(0)
                .SetTitle(Program.GetAppTitle())
                .SetUseOsDefaultSize(false)
                .SetUseOsDefaultLocation(false)
                .SetLeft(miniPlayer ? userSettings.MiniPlayerLeft ?? userSettings.WindowLeft : userSettings.WindowLeft)
                .SetTop(miniPlayer ? userSettings.MiniPlayerTop ?? userSettings.WindowTop : userSettings.WindowTop)
                .SetSize(miniPlayer ? StoredMiniPlayerSize ?? new Size(370, MiniPlayerContentHeight) : userSettings.WindowSize)
                .SetMaximized(_windowMaximized)
                .SetMinimized(_windowMinimized)
                //On Windows the mini player is kept on top once its content is up; Linux sets it here.
                .SetTopMost(!OperatingSystem.IsWindows() && miniPlayer && userSettings.MiniPlayerPinned && _canPin)
                .SetContextMenuEnabled(EnvironmentHelper.IsDebug)
                .SetDevToolsEnabled(EnvironmentHelper.IsDebug)
                .SetFileSystemAccessEnabled(false)
                .RegisterSizeChangedHandler((_, size) => TrackMiniPlayerGeometry(size: size))
                .RegisterLocationChangedHandler((_, location) => TrackMiniPlayerGeometry(location: location))
                .RegisterMaximizedHandler((_, _) => OnMaximized())
                .RegisterMinimizedHandler((_, _) => _windowMinimized = true)
                .RegisterRestoredHandler((_, _) =>
                {
                    _windowMaximized = false;
                    _windowMinimized = false;
                })
                .RegisterWindowCreatedHandler((sender, _) =>
                {
                    //The native window exists by now, so its handle can be used.
                    AttachTaskbarThumbnail(sender as PhotinoWindow);
                    // Both of these block, so they run on pool threads instead of in the creation
                    // handler.
                    ThreadPool.QueueUserWorkItem(_ => LoadMvcWhenReady());
                    // The splash watcher rides the same ready handler: this is the moment the webview
                    // handle exists, and it's where every other piece of post-window setup starts.
                    ThreadPool.QueueUserWorkItem(_ => WatchSplash());
                });
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                //The WebView2 profile is kept in the user's local application data rather than the
                //install folder.
                var userDataPath = GetWindowsPhotinoUserDataPath();
                Directory.CreateDirectory(userDataPath);
                photinoWindow.SetTemporaryFilesPath(userDataPath);
                //Photino's notifications are not used.
                photinoWindow.SetNotificationsEnabled(false);
            }
            // A missing icon file leaves the window without a custom icon.
            if (File.Exists(iconFile))
                photinoWindow.SetIconFile(iconFile);
            photinoWindow.Load(new Uri(_loopbackSession.GetSplashUrl(Program.Port)));
            _photinoWindow = photinoWindow;
            _photinoWindow.WindowClosingHandler = (_, _) =>
            {
                SaveWindowGeometry();
                //Closing via the window X should still stop the host; Photino never owns the host's
                //lifetime — it just stops it, and we exit as soon as WaitForClose returns.
                RequestHostShutdown();
                // Returning false lets the window close.
                return false;
            };
            _hostApplicationLifetime.ApplicationStopping.Register(CloseWindowFromHost);

            //The title is set once more after registration.
            _photinoWindow.SetTitle(Program.GetAppTitle());
            // This blocks until the window is closed. The call after it covers closes that didn't
            // go through the closing handler.
            _photinoWindow.WaitForClose();
            }
            catch (Exception ex) when (MissingWebKitNotice.TryHandle(ex, _serviceProvider.GetRequiredService<IMultiLanguageService>()))
            {
                // The window itself needed what the system didn't have: Photino loads its native
                // library (and WebKitGTK) only in WaitForClose. There's no window to close then.
                _photinoWindow = null;
            }
            RequestHostShutdown();
        }

        /// <summary>False in the windowless start, where the dialogs can't be shown.</summary>
        public bool HasWindow => _photinoWindow is not null;

        public bool IsContentReady => Volatile.Read(ref _contentReady) == 1;

        public void MarkContentReady()
        {
            Volatile.Write(ref _contentReady, 1);
        }

        public void NoteSplashServed() => _splashWatchdog.NoteServed();

        public void NoteSplashPolled() => _splashWatchdog.NotePolled();

        /// <summary>Watches the splash page, reporting when it can't be shown.</summary>
        private void WatchSplash()
        {
            try
            {
                Action? reload = null;
                // Elsewhere reload stays null.
                if (OperatingSystem.IsLinux())
                {
                    //On Linux the watchdog may load the splash page again.
                    reload = () => InvokeOnUi(() => _photinoWindow?.Load(new Uri(_loopbackSession.GetSplashUrl(Program.Port))));
                }
                _splashWatchdog.Watch(reload, message =>
                {
                    _logger.LogWarning("{Message}", message);
                    ExceptionHandlerService.ExceptionLogFile.logWarning(message);
                }, SplashWatchdog.DescribeWebKitProcesses, _hostApplicationLifetime.ApplicationStopping);
            }
            catch (Exception ex)
            {
                _exceptionHandlerService.HandleException(ex, _logger);
            }
        }

        public void BringToFront(string? startupId)
        {
            if (_photinoWindow is null)
                return;
            try
            {
                InvokeOnUi(() =>
                {
                    if (_photinoWindow.Minimized)
                        _photinoWindow.SetMinimized(false);

                    // When GTK presents the window with the startup id, the topmost toggle below
                    // is skipped.
                    if (OperatingSystem.IsLinux() && GtkActivation.Present(startupId))
                        return;

                    //Raised on top first, then set back to whether the mini player keeps it there.
                    MiniPlayerWindow.SetTopMost(_photinoWindow, true);
                    MiniPlayerWindow.SetTopMost(_photinoWindow, KeepsOnTop);
                });
            }
            catch (Exception ex)
            {
                _logger.LogWarning("Couldn't bring the window to front: {Error}", ex.Message);
            }
        }

        public bool CanPin => _canPin;

        /// <summary>Whether the mini player is flying its window over the others.</summary>
        private bool KeepsOnTop
        {
            get
            {
                // Pinning needs the mini player, the stored pin and a platform that can pin, all
                // at once.
                UserSettings.UserSettings s = _userSettingsService.UserSettings;
                return s.MiniPlayer && s.MiniPlayerPinned && _canPin;
            }
        }

        public void SetMiniPlayer(bool miniPlayer)
        {
            UserSettings.UserSettings userSettings = _userSettingsService.UserSettings;
            // This is a no-op when the mode is already the requested one, and nothing is saved.
            if (userSettings.MiniPlayer == miniPlayer)
                return;

            try
            {
                //Before the content is up there's no window to resize yet; the stored setting is
                //applied when it is.
                if (_photinoWindow is null || !IsContentReady)
                    userSettings.MiniPlayer = miniPlayer;
                else
                    InvokeOnUi(() =>
                    {
                        if (miniPlayer)
                            EnterMiniPlayer();
                        else
                            LeaveMiniPlayer();
                    });
                // The setting is saved whether the window was switched or only the flag was
                // stored.
                _userSettingsService.Save();
            }
            catch (Exception ex)
            {
                _exceptionHandlerService.HandleException(ex, _logger);
            }
        }

        public void SetMiniPlayerPinned(bool pinned)
        {
            //Stored whether or not there's a window right now.
            _userSettingsService.UserSettings.MiniPlayerPinned = pinned;
            _userSettingsService.Save();

            // Otherwise the pin is only stored, and ApplyMiniPlayerGeometry applies it through
            // KeepsOnTop once the mini player is shown.
            if (_photinoWindow is null || !IsContentReady || !_userSettingsService.UserSettings.MiniPlayer || !_canPin)
                return;

            try
            {
                InvokeOnUi(() => MiniPlayerWindow.SetTopMost(_photinoWindow, pinned));
            }
            catch (Exception ex)
            {
                _logger.LogWarning("Couldn't pin the mini player: {Error}", ex.Message);
            }
        }

        /// <summary>Turns the running window into the mini player: geometry swapped, flag stored.</summary>
        private void EnterMiniPlayer()
        {
            // This has to come before the flag flips and the window shrinks, since it reads the
            // window's current normal geometry.
            StoreNormalGeometry();
            // The flag is set before ApplyMiniPlayerGeometry, because KeepsOnTop reads it to
            // decide the pin.
            _userSettingsService.UserSettings.MiniPlayer = true;
            // The window leaves the maximized state first, so the mini player size that follows
            // takes effect.
            if (_photinoWindow!.Maximized)
                _photinoWindow.SetMaximized(false);

            ApplyMiniPlayerGeometry();
        }

        /// <summary>Turns the running window back into a normal one, in its own place.</summary>
        private void LeaveMiniPlayer()
        {
            //Stored as the mini player, so reopening it goes where it was left.
            StoreMiniPlayerGeometry();
            // The flag is cleared only after the mini player geometry is stored, because
            // StoreMiniPlayerGeometry doesn't check it.
            _userSettingsService.UserSettings.MiniPlayer = false;
            RestoreNormalWindow();
        }

        /// <summary>Applies the player's stored geometry; safe only on the UI thread.</summary>
        private void ApplyMiniPlayerGeometry()
        {
            UserSettings.UserSettings userSettings = _userSettingsService.UserSettings;
            Size content = ApplyMiniPlayerMinimum();
            Size stored = StoredMiniPlayerSize ?? content;
            // The stored size may not be smaller than the content's minimum. For example, a stored
            // 370x90 with a minimum of 300x120 gives 370x120.
            _photinoWindow!.SetSize(Math.Max(stored.Width, content.Width), Math.Max(stored.Height, content.Height));
            // The location is applied only when both coordinates are stored. Otherwise the window
            // keeps its current place.
            if (userSettings.MiniPlayerLeft is not null && userSettings.MiniPlayerTop is not null)
                _photinoWindow.SetLocation(new Point(userSettings.MiniPlayerLeft.Value, userSettings.MiniPlayerTop.Value));
            MiniPlayerWindow.SetTopMost(_photinoWindow, KeepsOnTop);
        }

        /// <summary>The smallest the player may be on this display's scale.
        /// Also records that scale as the one the minimum was figured at.</summary>
        private Size ApplyMiniPlayerMinimum()
        {
            // Only Windows passes the real window handle; elsewhere 0 is passed.
            nint handle = OperatingSystem.IsWindows() ? _photinoWindow!.WindowHandle : 0;
            Size minimum = MiniPlayerWindow.GetMinimumSize(handle, MiniPlayerContentHeight);
            // RefreshMiniPlayerMinimumOnDpiChange compares against this value, and it does nothing
            // while this is still 0.
            _miniPlayerMinimumDpi = MiniPlayerWindow.GetDpi(handle);
            _photinoWindow!.SetMinSize(minimum.Width, minimum.Height);
            return minimum;
        }

        /// <summary>The minimum size is measured in pixels, but the content is laid out in DIPs: on
        /// another scale it no longer fits, and the content is what gets cut off — the stored size says
        /// nothing about that, so it has to be watched for.</summary>
        private void RefreshMiniPlayerMinimumOnDpiChange()
        {
            // Sizes seen while minimized or maximized aren't the player's own, so no minimum is
            // figured from them.
            if (!OperatingSystem.IsWindows() || _miniPlayerMinimumDpi == 0 || _windowMinimized || _windowMaximized)
                return;
            if (MiniPlayerWindow.GetDpi(_photinoWindow!.WindowHandle) == _miniPlayerMinimumDpi)
                return;

            // The resize is queued and marshalled back, so SetSize isn't called from within the
            // size-changed handler that triggered it.
            ThreadPool.QueueUserWorkItem(_ =>
            {
                try
                {
                    InvokeOnUi(() =>
                    {
                        // The mini player may have been left between queueing and running.
                        if (!_userSettingsService.UserSettings.MiniPlayer)
                            return;
                        Size minimum = ApplyMiniPlayerMinimum();
                        // The window only ever grows here. For example, 300x100 with a new minimum
                        // of 360x130 becomes 360x130, while a window already larger is left alone.
                        if (_photinoWindow!.Width < minimum.Width || _photinoWindow.Height < minimum.Height)
                            _photinoWindow.SetSize(
                                Math.Max(_photinoWindow.Width, minimum.Width),
                                Math.Max(_photinoWindow.Height, minimum.Height));
                    });
                }
                catch (Exception ex)
                {
                    _logger.LogWarning("Couldn't fit the mini player to the display scaling: {Error}", ex.Message);
                }
            });
        }

        /// <summary>Brings the saved normal geometry back once the player is not in mini player mode.</summary>
        private void RestoreNormalWindow()
        {
            UserSettings.UserSettings userSettings = _userSettingsService.UserSettings;
            MiniPlayerWindow.SetTopMost(_photinoWindow!, false);
            // The mini player's minimum is dropped so the normal window can take any stored size.
            _photinoWindow!.SetMinSize(0, 0);
            // The window is unmaximized so the size and location below apply to the restored
            // window. It is maximized again only if that was the saved state.
            if (_photinoWindow.Maximized)
                _photinoWindow.SetMaximized(false);
            _photinoWindow.SetSize(userSettings.WindowSize);
            _photinoWindow.SetLocation(new Point(userSettings.WindowLeft, userSettings.WindowTop));
            if (userSettings.WindowState == WindowState.Maximized)
                _photinoWindow.SetMaximized(true);
        }

        private void OnMaximized()
        {
            _windowMaximized = true;
            if (!_userSettingsService.UserSettings.MiniPlayer)
                return;

            //A player can't be maximized; back to the normal window first.
            _userSettingsService.UserSettings.MiniPlayer = false;
            // The restore runs from a pool thread and is marshalled back, instead of resizing
            // inside the maximized handler itself.
            ThreadPool.QueueUserWorkItem(_ =>
            {
                try
                {
                    InvokeOnUi(RestoreNormalWindow);
                    _userSettingsService.Save();
                    _serviceProvider.GetRequiredService<IStatusService>().RefreshArea(Area.Body);
                }
                catch (Exception ex)
                {
                    _exceptionHandlerService.HandleException(ex, _logger);
                }
            });
        }

        private void TrackMiniPlayerGeometry(Size? size = null, Point? location = null)
        {
            if (!_userSettingsService.UserSettings.MiniPlayer)
                return;
            // A size change may come with a display of another scale, so the minimum is checked at once.
            if (size is not null)
                RefreshMiniPlayerMinimumOnDpiChange();
            lock (_miniPlayerGeometryLock)
            {
                // Size and location events arrive separately. Keeping the other pending value
                // means a move after a resize doesn't drop the new size.
                _miniPlayerPendingSize = size ?? _miniPlayerPendingSize;
                _miniPlayerPendingLocation = location ?? _miniPlayerPendingLocation;
            }
            // Each event pushes the one-shot timer back by 250 ms, so a drag of many events stores
            // its geometry once, 250 ms after the last event.
            _ = _miniPlayerGeometryTimer.Change(MiniPlayerGeometryDelayMs, Timeout.Infinite);
        }

        private void StorePendingMiniPlayerGeometry()
        {
            // The whole read, store and clear sequence holds the lock, so TrackMiniPlayerGeometry
            // can't add a value between the store and the clear.
            lock (_miniPlayerGeometryLock)
            {
                UserSettings.UserSettings userSettings = _userSettingsService.UserSettings;
                if (userSettings.MiniPlayer && !_windowMaximized && !_windowMinimized)
                {
                    if (_miniPlayerPendingSize is not null)
                        StoreMiniPlayerSize(_miniPlayerPendingSize.Value);
                    if (_miniPlayerPendingLocation is not null)
                    {
                        userSettings.MiniPlayerLeft = _miniPlayerPendingLocation.Value.X;
                        userSettings.MiniPlayerTop = _miniPlayerPendingLocation.Value.Y;
                    }
                }
                // Pending values are cleared even when they weren't stored. A size gathered while
                // maximized, minimized or after leaving the mini player is then never written
                // later.
                _miniPlayerPendingSize = null;
                _miniPlayerPendingLocation = null;
            }
        }

        private void StoreNormalGeometry()
        {
            UserSettings.UserSettings userSettings = _userSettingsService.UserSettings;
            // A maximized or minimized state keeps the last restored size and position, so
            // restoring later lands there.
            if (_photinoWindow!.Maximized)
                userSettings.WindowState = WindowState.Maximized;
            else if (_photinoWindow.Minimized)
                userSettings.WindowState = WindowState.Minimized;
            else
            {
                userSettings.WindowState = WindowState.Restored;
                userSettings.WindowSize = new Size(_photinoWindow.Width, _photinoWindow.Height);
                userSettings.WindowLeft = _photinoWindow.Left;
                userSettings.WindowTop = _photinoWindow.Top;
            }
        }

        private void StoreMiniPlayerGeometry()
        {
            // Mini player geometry is never taken from a maximized or minimized window.
            if (_photinoWindow!.Maximized || _photinoWindow.Minimized)
                return;

            UserSettings.UserSettings userSettings = _userSettingsService.UserSettings;
            StoreMiniPlayerSize(new Size(_photinoWindow.Width, _photinoWindow.Height));
            userSettings.MiniPlayerLeft = _photinoWindow.Left;
            userSettings.MiniPlayerTop = _photinoWindow.Top;
        }

        /// <summary>The height of the player's content in the current theme.</summary>
        private int MiniPlayerContentHeight =>
            MiniPlayerWindow.GetContentHeight(_themesService.CurrentTheme);

        /// <summary>
        /// This is null when no dictionary exists or the current theme has no entry.
        /// </summary>
        private Size? StoredMiniPlayerSize =>
            _userSettingsService.UserSettings.MiniPlayerSizes is { } sizes
            && sizes.TryGetValue(_themesService.CurrentTheme.Code, out Size size)
            ? size
            : null;

        private void StoreMiniPlayerSize(Size size)
        {
            UserSettings.UserSettings userSettings = _userSettingsService.UserSettings;
            // The dictionary is replaced with a copy rather than changed in place. Sizes are kept
            // per theme code because the content height depends on the theme. For example, {A:
            // 370x120} becomes {A: 370x120, B: 400x140} after storing 400x140 under theme B.
            Dictionary<string, Size> sizes = userSettings.MiniPlayerSizes is null
                ? new Dictionary<string, Size>()
                : new Dictionary<string, Size>(userSettings.MiniPlayerSizes);
            sizes[_themesService.CurrentTheme.Code] = size;
            userSettings.MiniPlayerSizes = sizes;
        }

        private void SaveWindowGeometry()
        {
            try
            {
                if (_photinoWindow is null)
                    return;

                if (_userSettingsService.UserSettings.MiniPlayer)
                    StoreMiniPlayerGeometry();
                else
                    StoreNormalGeometry();
                _userSettingsService.Save();
            }
            catch (Exception ex)
            {
                _exceptionHandlerService.HandleException(ex, _logger);
            }
        }

        private void RequestHostShutdown()
        {
            // Run, the closing handler and the missing-WebKit path can all reach this. The
            // exchange lets only the first caller call StopApplication.
            if (Interlocked.Exchange(ref _shutdownStarted, 1) == 0)
                _hostApplicationLifetime.StopApplication();
        }

        /// <summary>Closes the window when the host shuts down from outside the WebView (SIGTERM, systemd
        /// stop).</summary>
        private void CloseWindowFromHost()
        {
            try
            {
                _photinoWindow?.Close();
            }
            catch (Exception ex)
            {
                _logger.LogError("{0}: {1}", ex.GetType().Name, ex.Message);
            }
        }

        /// <summary>On a thread-pool thread: waits until the host responds, then spins up the background
        /// services.</summary>
        private void LoadMvcWhenReady()
        {
            try
            {
                WaitUntilHttpOk(_loopbackSession.GetReadyCheckUrl(Program.Port));
                if (_userSettingsService.UserSettings.MiniPlayer)
                    // The minimum has to be in place before the window is shown, or it opens at the
                    // normal size it can't shrink below.
                    InvokeOnUi(ApplyMiniPlayerGeometry);

                //Merely resolving this builds whatever it depends on and starts its background work.
                //Before the readiness flip.
                _serviceProvider.GetRequiredService<ILibraryService>();
                // Until this flips, SetMiniPlayer and SetMiniPlayerPinned only store settings and
                // never touch the window.
                Volatile.Write(ref _contentReady, 1);
                StartDesktopPlayerControlsWithWindow();
                _serviceProvider.GetRequiredService<AppUpdateService>().Begin();
            }
            catch (OperationCanceledException)
            {
                //Shutdown began before the host became reachable; nothing to surface.
            }
            catch (Exception ex)
            {
                //The splash page stays on screen with no way to reach the real UI; make the failure
                //visible instead of leaving only "Loading...".
                _exceptionHandlerService.HandleException(ex, _logger);
            }
        }

        /// <summary>Right after the native window is created: attaches the taskbar thumbnail to the
        /// window.</summary>
        private void AttachTaskbarThumbnail(PhotinoWindow? window)
        {
            if (!OperatingSystem.IsWindows() || window is null)
                return;
            try
            {
                _serviceProvider.GetRequiredService<Features.Background.TaskbarThumbnail>().Attach(window.WindowHandle);
            }
            catch (Exception ex)
            {
                _logger.LogWarning("Couldn't set up the taskbar thumbnail: {Error}", ex.Message);
            }
        }

        private void StartDesktopPlayerControlsWithWindow()
        {
            StartDesktopPlayerControls(hasWindow: true);
        }

        /// <summary>
        /// No ready check runs here and the content-ready flag is never set, so with no window the
        /// mini player calls only store settings.
        /// </summary>
        public void StartWithoutWindow()
        {
            // The splash address admits a browser on this machine in place of the window.
            _logger.LogInformation("LocalSound runs without a window: open {Url} in a browser", _loopbackSession.GetSplashUrl(Program.Port));
            //On a thread of its own, like LoadMvcWhenReady: the initial library scan runs on the constructing
            //thread.
            ThreadPool.QueueUserWorkItem(_ =>
            {
                try
                {
                    _serviceProvider.GetRequiredService<ILibraryService>();
                    StartDesktopPlayerControls(hasWindow: false);
                }
                catch (Exception ex) { _exceptionHandlerService.HandleException(ex, _logger); }
            });
        }

        /// <summary>
        /// Starts the desktop's player controls: the taskbar thumbnail on Windows, MPRIS on Linux.
        /// </summary>
        /// <param name="hasWindow">
        /// Whether the window exists. Callers pass false only when there's no window at all.
        /// </param>
        private void StartDesktopPlayerControls(bool hasWindow)
        {
            try
            {
                // On any other platform no player controls are started.
                if (OperatingSystem.IsWindows())
                    _serviceProvider.GetRequiredService<Features.Background.TaskbarThumbnail>().Start();
                else if (OperatingSystem.IsLinux())
                    _serviceProvider.GetRequiredService<Features.Background.MprisService>().Start(hasWindow);
            }
            catch (Exception ex)
            {
                _logger.LogWarning("Couldn't start the desktop's player controls: {Error}", ex.Message);
            }
        }

        /// <summary>Polls until the host sends a success response — presence of a listener alone doesn't
        /// mean ours.</summary>
        private void WaitUntilHttpOk(string url)
        {
            // Each attempt gives up after 2 s, so a listener that never answers can't stall the
            // loop. Attempts are 250 ms apart.
            using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(2) };
            client.DefaultRequestHeaders.TryAddWithoutValidation("Cookie", $"{LoopbackSession.CookieName}={_loopbackSession.CookieValue}");
            while (!_hostApplicationLifetime.ApplicationStopping.IsCancellationRequested)
            {
                try
                {
                    using HttpResponseMessage response = client.GetAsync(url, _hostApplicationLifetime.ApplicationStopping)
                        .GetAwaiter().GetResult();
                    if (response.IsSuccessStatusCode)
                        return;
                }
                catch (OperationCanceledException) when (_hostApplicationLifetime.ApplicationStopping.IsCancellationRequested)
                {
                    throw;
                }
                catch
                {
                    //Not listening yet, or the handshake failed; retry until cancelled.
                }
                Thread.Sleep(MiniPlayerGeometryDelayMs);
            }
            // The loop only ends through shutdown, so this lets the caller's
            // OperationCanceledException branch treat it as shutdown.
            throw new OperationCanceledException();
        }

        private static string GetWindowsPhotinoUserDataPath()
        {
            return Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "LocalSound",
                "Photino");
        }

        public string GetSplashHtml()
        {
            GetSplashColors(out string background, out string foreground);

            // Appending 33 to the foreground gives an #RRGGBBAA ring at about 20% opacity (0x33 is
            // 51 of 255) when the foreground is a six-digit hex colour. The page polls every 250
            // ms, and location.replace keeps the splash out of the history.
            return "<!DOCTYPE html><html><head><meta charset=\"utf-8\"/><link rel=\"icon\" href=\"/img/empty.png\"/><style>"
                + "html,body{margin:0;width:100%;height:100%;background:" + background + ";color:" + foreground
                + ";display:flex;align-items:center;justify-content:center;font-family:system-ui,sans-serif}"
                + ".loaderWrapper{text-align:center}"
                + ".spinner{width:32px;height:32px;margin:0 auto 8px;border:3px solid " + foreground
                + "33;border-top-color:" + foreground + ";border-radius:50%;animation:spin .8s linear infinite}"
                + "@keyframes spin{to{transform:rotate(360deg)}}</style></head>"
                + "<body><div class=\"loaderWrapper\"><div class=\"spinner\"></div><div>Loading...</div></div>"
                + "<script>(function poll(){fetch('/status/startup').then(function(r){if(r.ok)location.replace('/');else setTimeout(poll,250);}).catch(function(){setTimeout(poll,250);});})();</script>"
                + "</body></html>";
        }

        private void GetSplashColors(out string background, out string foreground)
        {
            //Reuse the loaded MVC theme instead of the persisted UserSettings.Theme, which holds the value from the previous run.
            ThemeColors.GetWindowColors(_themesService.CurrentTheme?.Code, out background, out foreground);
        }

        public string? ShowOpenFile(string title, string? defaultPath, (string Name, string[] Extensions)[]? filters)
        {
            if (_photinoWindow is null)
                return null;
            try
            {
                var folder = ToDialogDirectory(defaultPath);
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                {
                    //On Linux the dialog is driven here on the UI thread rather than by Photino.
                    string? gtkResult = null;
                    // The result is captured in the closure and read once Invoke returns.
                    _photinoWindow.Invoke(() => gtkResult = GtkFileChooser.ShowOpen(title, folder, filters));
                    return gtkResult;
                }
                string[] paths = _photinoWindow.ShowOpenFile(title, folder, false, filters);
                // Single selection only: the first path is returned, or null when nothing was
                // chosen.
                return paths is { Length: > 0 } ? paths[0] : null;
            }
            catch (Exception ex)
            {
                _exceptionHandlerService.HandleException(ex, _logger);
                return null;
            }
        }

        public string? ShowSaveFile(string title, string? defaultPath, (string Name, string[] Extensions)[]? filters)
        {
            if (_photinoWindow is null)
                return null;
            try
            {
                SplitSavePath(defaultPath, out var folder, out var fileName);
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                {
                    string? gtkResult = null;
                    _photinoWindow.Invoke(() => gtkResult = GtkFileChooser.ShowSave(title, folder, fileName, filters));
                    return gtkResult;
                }
                return _photinoWindow.ShowSaveFile(title, folder, filters);
            }
            catch (Exception ex)
            {
                _exceptionHandlerService.HandleException(ex, _logger);
                return null;
            }
        }

        public string? ShowOpenFolder(string title, string? defaultPath)
        {
            if (_photinoWindow is null)
                return null;
            try
            {
                var folder = ToDialogDirectory(defaultPath);
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                {
                    string? gtkResult = null;
                    _photinoWindow.Invoke(() => gtkResult = GtkFileChooser.ShowFolder(title, folder));
                    return gtkResult;
                }
                string[] paths = _photinoWindow.ShowOpenFolder(title, folder, false);
                return paths is { Length: > 0 } ? paths[0] : null;
            }
            catch (Exception ex)
            {
                _exceptionHandlerService.HandleException(ex, _logger);
                return null;
            }
        }

        public bool? AskToRestart(string title, string message)
        {
            var result = ShowPrompt(title, message, PhotinoDialogButtons.YesNo, PhotinoDialogIcon.Question);
            // Any answer other than Yes or No, including the Cancel returned when there is no
            // window, gives null.
            return result switch
            {
                PhotinoDialogResult.Yes => true,
                PhotinoDialogResult.No => false,
                _ => null,
            };
        }

        public void ShowNote(string title, string message) => ShowPrompt(title, message, PhotinoDialogButtons.Ok, PhotinoDialogIcon.Info);

        private PhotinoDialogResult ShowPrompt(string title, string message, PhotinoDialogButtons buttons, PhotinoDialogIcon icon)
        {
            if (_photinoWindow is null)
                return PhotinoDialogResult.Cancel;
            try
            {
                // The result stays Cancel unless ShowMessage returns.
                var result = PhotinoDialogResult.Cancel;
                InvokeOnUi(() => result = _photinoWindow.ShowMessage(title, message, buttons, icon));
                return result;
            }
            catch (Exception ex)
            {
                _exceptionHandlerService.HandleException(ex, _logger);
                return PhotinoDialogResult.Cancel;
            }
        }

        /// <summary>Runs <paramref name="action"/> on the window's UI thread; a caller on an STA thread runs it
        /// directly.</summary>
        private void InvokeOnUi(Action action)
        {
            // Any STA thread is taken to be the window's own thread and runs the action inline.
            // Thread-pool threads are MTA, so calls queued from them always go through Invoke.
            if (Thread.CurrentThread.GetApartmentState() == ApartmentState.STA)
            {
                action();
                return;
            }
            _photinoWindow!.Invoke(action);
        }

        private static void SplitSavePath(string? defaultPath, out string folder, out string fileName)
        {
            if (string.IsNullOrWhiteSpace(defaultPath))
            {
                folder = UserSettingsService.GetUserFolder();
                fileName = LibraryService.DefaultFileName;
                return;
            }

            //A folder where a file should be: the folder is used with the default file name.
            if (Directory.Exists(defaultPath))
            {
                folder = defaultPath;
                fileName = LibraryService.DefaultFileName;
                return;
            }

            // A bare file name has an empty directory. For example, "list.m3u" gives the user
            // folder with "list.m3u", and a path ending in a separator gives the default file
            // name.
            folder = Path.GetDirectoryName(defaultPath)!;
            fileName = Path.GetFileName(defaultPath);
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
                folder = UserSettingsService.GetUserFolder();
            if (string.IsNullOrEmpty(fileName))
                fileName = LibraryService.DefaultFileName;
        }

        /// <summary>GTK and the Windows picker both want an existing directory; a defaultPath is a cache of the
        /// last chosen file, which may since have been moved or deleted.</summary>
        private static string ToDialogDirectory(string? defaultPath)
        {
            if (string.IsNullOrWhiteSpace(defaultPath))
                return UserSettingsService.GetUserFolder();
            if (Directory.Exists(defaultPath))
                return defaultPath;
            // For a path to a file that has since been deleted, its folder is used if that still
            // exists.
            var folder = Path.GetDirectoryName(defaultPath);
            return !string.IsNullOrEmpty(folder) && Directory.Exists(folder)
                ? folder
                : UserSettingsService.GetUserFolder();
        }
    }
}
