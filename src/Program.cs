using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Text.Json;
using LorsaLio.LocalSound.Features.MultiLanguage;
using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Options;
using System.Threading;
using Velopack;
using LorsaLio.LocalSound.Features.Background;
using LorsaLio.LocalSound.Features.ExceptionHandler;
using LorsaLio.LocalSound.Features.Misc;
using LorsaLio.LocalSound.Features.Distribution;

namespace LorsaLio.LocalSound
{
    public class Program
    {
        /// <summary>
        /// Passed to Velopack as the Windows application user model id.
        /// </summary>
        public const string WindowsAppUserModelId = "velopack.LorsaLio.LocalSound";

        private static IHost? _host;
        /// <summary>
        /// -1 means no port has been chosen yet. The first read of Port replaces it, and every
        /// later read returns the same value.
        /// </summary>
        private static int _port = -1;
        private static string[] _launchTargets = [];
        private static bool _isSingleInstance;
        public static int Port
        {
            get
            {
                if (_port == -1)
                {
                    // Random.Next excludes its upper bound, so the search starts somewhere in
                    // 10000–19999 and moves upward from there.
                    _port = GetAvailablePort(new Random().Next(10000, 20000));
                }
                return _port;
            }

        }
        public static IHost? WebHost => _host;
        public static string[] LaunchTargets => _launchTargets;
        public static bool IsSingleInstance => _isSingleInstance;
        /// <summary>
        /// Windowed unless the first argument equals "nophotino" ignoring case. An empty argument
        /// list means windowed.
        /// </summary>
        public static bool UsePhotinoWindow(string[] args) => args.Length == 0 || !args[0].Equals("nophotino", StringComparison.OrdinalIgnoreCase);

        [SupportedOSPlatform("windows")]
        private static VelopackApp AddWindowsHooks(VelopackApp velopack) =>
            velopack
                .OnAfterInstallFastCallback(_ => RegisterWithWindows(register: true))
                .OnAfterUpdateFastCallback(_ => RegisterWithWindows(register: true))
                .OnBeforeUninstallFastCallback(_ => RegisterWithWindows(register: false));

        [SupportedOSPlatform("windows")]
        private static void RegisterWithWindows(bool register)
        {
            // Never throw out of a Velopack-registered callback.
            try
            {
                if (register)
                {
                    WindowsRegistration.Register(Environment.ProcessPath!);
                }
                else
                {
                    WindowsRegistration.Unregister();
                }
            }
            catch (Exception e)
            {
                ExceptionHandlerService.ExceptionLogFile.logException(e);
            }
        }

        /// <summary>
        /// STAThread gives the main thread the single-threaded apartment that the Photino window
        /// later runs on.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            var velopack = VelopackApp.Build()
                .SetAppUserModelId(WindowsAppUserModelId);
            if (OperatingSystem.IsWindows())
            {
                velopack = AddWindowsHooks(velopack);
            }
            // Velopack handles its lifecycle hooks here, before the single-instance check or any
            // host setup.
            velopack.Run();

            // Single instance first: a second launch hands its files to the
            // live server and exits before the rest of this method runs.
            var startsWindow = UsePhotinoWindow(args);
            // In windowless mode the first argument is the "nophotino" flag, so it is not
            // forwarded as a file. The running instance has a working folder of its own, so a
            // relative path goes as a full one.
            var forwardedArgs = (startsWindow ? args : args.Skip(1)).Select(arg => Path.Combine(Environment.CurrentDirectory, arg)).ToArray();
            // If the lock is taken, SendOrAcquire either hands forwardedArgs to the running
            // instance or acquires the lock itself. Any result other than Acquired ends this
            // process.
            if (!SingleInstance.TryAcquire())
            {
                if (SingleInstance.SendOrAcquire(forwardedArgs,
                        GtkActivation.LaunchStartupId()) != SingleInstance.Handover.Acquired)
                {
                    return;
                }
            }

            // Example: args ["nophotino","a.mp3"] gives forwardedArgs [<cwd>/a.mp3], and args
            // becomes ["nophotino"]. The host never sees file paths, and CreateHostBuilder still
            // detects windowless mode. An absolute path passes through Path.Combine unchanged.
            _launchTargets = forwardedArgs;
            _isSingleInstance = true;
            args = startsWindow ? [] : [args[0]];

            try
            {
                _host = CreateHostBuilder(args).Build();
                // Resolving the language service here constructs it before the host starts, so a
                // failure lands in the catch below.
                _host.Services.GetRequiredService<IMultiLanguageService>();
                if (!startsWindow)
                {
                    // Windowless start never opens a window: record the page as
                    // loaded now.
                    _host.Services.GetRequiredService<PhotinoAppWindow>().MarkContentReady();
                }
                // The host starts first, so the server is listening before the window or the
                // windowless mode is set up.
                _host.Start();

                if (startsWindow)
                {
                    // Windowed start: the app owns the Program thread (Photino).
                    _host.Services.GetRequiredService<PhotinoAppWindow>().Run();
                }
                else
                {
                    _host.Services.GetRequiredService<PhotinoAppWindow>().StartWithoutWindow();
                }
                // Blocks until the host shuts down. The lock is released before ExitGuard starts.
                // The finally block releases it as well, which also covers the exception path.
                _host.WaitForShutdown();
                SingleInstance.Release();
                ExitGuard.Start();
            }
            catch (Exception e)
            {
                ExceptionHandlerService.ExceptionLogFile.logException(e);
                // The exception is logged to the exception log file and then rethrown, so the
                // process still fails.
                throw;
            }
            finally
            {
                _host?.Dispose();
                SingleInstance.Release();
            }
        }

        public static IHostBuilder CreateHostBuilder(string[] args){
            var builder = Host.CreateDefaultBuilder(args)
                .ConfigureServices(services =>
                {
                    services.Configure<HostOptions>(options =>
                    {
                        // Host shutdown is bounded by ExitGuard.ShutdownTimeout.
                        options.ShutdownTimeout = ExitGuard.ShutdownTimeout;
                    });
                })
                .UseContentRoot(AppContext.BaseDirectory);

            // Only windowed mode swaps in PhotinoHostLifetime, which ties host lifetime to the
            // window. Windowless mode keeps the default lifetime.
            if (UsePhotinoWindow(args))
            {
                builder.ConfigureServices(services =>
                {
                    services.AddSingleton<IHostLifetime, PhotinoHostLifetime>();
                });
            }

            return builder.ConfigureWebHostDefaults(webBuilder =>
                {
                    string serviceDir = AppContext.BaseDirectory;
                    webBuilder.UseContentRoot(serviceDir);
                    string wwwrootDir = Path.Combine( serviceDir, "wwwroot");
                    webBuilder.UseWebRoot( wwwrootDir );
                    webBuilder.UseStartup<Startup>();
                    // Binds to loopback only. Reading Port here is what triggers the port choice
                    // if it has not been made yet.
                    webBuilder.UseUrls($"http://127.0.0.1:{Port}");
                    webBuilder.ConfigureKestrel(options =>
                    {
                        // Kestrel is told not to close idle connections or slow responses to the
                        // local window. Not Timeout.InfiniteTimeSpan: Kestrel keeps it as
                        // TimeSpan.MaxValue, whose deadline overflows and closes the connection
                        // at the next heartbeat.
                        options.Limits.KeepAliveTimeout = TimeSpan.FromDays(365);
                        // Null removes Kestrel's minimum response data rate, so slow reads are not
                        // cut off.
                        options.Limits.MinResponseDataRate = null;
                    });
                });
        }

        /// <summary>
        /// Gathers ports at or above startingPort from active TCP connections, TCP listeners and
        /// UDP listeners, then returns the first port not in that list. Example: start 12000 with
        /// 12000 and 12001 busy returns 12002. If every port up to 65534 is busy, it returns 0.
        /// </summary>
        private static int GetAvailablePort(int startingPort)
        {
            var portsInUse = new List<int>();
            IPGlobalProperties ipGlobalProperties = IPGlobalProperties.GetIPGlobalProperties();

            TcpConnectionInformation[] tcpConnInfoArray = ipGlobalProperties.GetActiveTcpConnections();
            portsInUse.AddRange(
                from n
                in tcpConnInfoArray
                where n.LocalEndPoint.Port >= startingPort
                select n.LocalEndPoint.Port);

            IPEndPoint[] ipEndPoints = ipGlobalProperties.GetActiveTcpListeners();

            portsInUse.AddRange(from n in ipEndPoints where n.Port >= startingPort select n.Port);

            ipEndPoints = ipGlobalProperties.GetActiveUdpListeners();

            portsInUse.AddRange(from n in ipEndPoints where n.Port >= startingPort select n.Port);

            portsInUse.Sort();

            for (int port = startingPort; port < UInt16.MaxValue; port++)
                if (!portsInUse.Contains(port))
                    return port;

            return 0;
        }

        /// <summary>
        /// Returns the full four-part entry assembly version, or "" when there is no entry assembly
        /// or version.
        /// </summary>
        public static string GetFullVersion() {
            var entryAssembly = Assembly.GetEntryAssembly();
            var name = entryAssembly?.GetName();
            return name?.Version?.ToString() ?? "";
        }

        public static string GetAppTitle() {
            var entryAssembly = Assembly.GetEntryAssembly();
            var name = entryAssembly?.GetName();
            var version = name?.Version;
            var shortVersion = version==null?"": $"{version.ToString(3)}";

            return $"LocalSound V {shortVersion}";
        }

    }
}
