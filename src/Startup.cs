using LorsaLio.LocalSound.Features.Background;
using LorsaLio.LocalSound.Features.Distribution;
using LorsaLio.LocalSound.Features.ExceptionHandler;
using LorsaLio.LocalSound.Features.Library;
using LorsaLio.LocalSound.Features.MultiLanguage;
using LorsaLio.LocalSound.Features.Player;
using LorsaLio.LocalSound.Features.UserSettings;
using LorsaLio.LocalSound.Features.Themes;
using LorsaLio.LocalSound.Features.Status;
using LorsaLio.LocalSound.Features.MusicBrainz;
using LorsaLio.LocalSound.Features.CdRip;
using LorsaLio.LocalSound.Features.UsbImport;
using LorsaLio.LocalSound.Features.UsbExport;
using LorsaLio.LocalSound.Features.Radio;
using LorsaLio.LocalSound.Features.Misc;
using ImageMagick;
using Microsoft.AspNetCore.Http.Features;

namespace LorsaLio.LocalSound;

/// <summary>
/// Startup configuration for the ASP.NET Core app
/// </summary>
public class Startup
{
    public IConfiguration Configuration { get; }

    //Constructor
    public Startup(IConfiguration configuration)
    {
        Configuration = configuration;
    }

    // This method gets called by the runtime. Use this method to add services to the container.
    public void ConfigureServices(IServiceCollection services)
    {
        // Magick.NET resource limits.
        ResourceLimits.Width = 16384;
        // Magick.NET raises an error for images wider or taller than 16384 pixels. These limits
        // are static, so they apply to every image decoded anywhere in the process.
        ResourceLimits.Height = 16384;
        // 536870912 bytes is 512 × 1024 × 1024, so Magick.NET may use at most 512 MiB of memory.
        ResourceLimits.Memory = 536870912;

        // Allow forms with up to 1,048,576 values (the built-in default is 1,024).
        services.Configure<FormOptions>(options =>
        {
            // 1048576 is 1024 × 1024. A form posting more values than this fails to be read
            // instead of being truncated.
            options.ValueCountLimit = 1048576;
        });

        //Global no-cache filter
        services.AddMvc(options => options.Filters.Add(typeof(GlobalNoCacheFilter), 2));

        services.AddHostedService<AppShutdownHostedService>();

        services.AddSingleton<InstallIdentityService>();
        // The hosted registration resolves the singleton, so one instance serves both injection
        // and the host's start and stop. Registering the type as hosted directly would create a
        // second instance.
        services.AddHostedService<InstallIdentityService>(provider => provider.GetRequiredService<InstallIdentityService>());

        // CD and DVD insertion tell the player to show what it holds.
        services.AddHostedService<OpticalMediaListener>();

        //Background tasks
        if (Program.IsSingleInstance)
        {
            // This service is registered only when Program.IsSingleInstance holds; otherwise it
            // never runs.
            services.AddHostedService<LaunchRequestService>();
        }
        services.AddSingleton<LoopbackSession>();
        services.AddSingleton<ILoopbackAccessPolicy, LoopbackAccessPolicy>();

        //Photino's app window, serving as the main window, the native dialog
        //service and the update prompt.
        services.AddSingleton<PhotinoAppWindow>();
        // The three interfaces forward to the one PhotinoAppWindow singleton. Mapping each
        // interface to the type directly would build a separate window object per interface.
        services.AddSingleton<INativeDialogService>(
            serviceProvider => serviceProvider.GetRequiredService<PhotinoAppWindow>());
        services.AddSingleton<IAppWindow>(
            serviceProvider => serviceProvider.GetRequiredService<PhotinoAppWindow>());
        services.AddSingleton<IUpdatePrompt>(
            serviceProvider => serviceProvider.GetRequiredService<PhotinoAppWindow>());
        services.AddSingleton<NowPlaying>();

        // OS integrations for the running window: the Windows taskbar thumbnail
        // buttons and the Linux MPRIS media player interface.
        if (OperatingSystem.IsWindows())
        {
            // This is registered only on Windows, and MprisService only on Linux. Elsewhere
            // GetService returns null for them and GetRequiredService throws.
            services.AddSingleton<TaskbarThumbnail>();
        }
        if (OperatingSystem.IsLinux())
        {
            services.AddSingleton<MprisService>();
        }
        services.AddSingleton<AppUpdateService>();
        services.AddSingleton<NoticeService>();
        // This uses the same forwarding as InstallIdentityService: the hosted service is the
        // injected NoticeService instance.
        services.AddHostedService<NoticeService>(
            serviceProvider => serviceProvider.GetRequiredService<NoticeService>());

        services.AddSingleton(Configuration);

        services.AddSingleton<IExceptionHandlerService, ExceptionHandlerService>();

        services.AddSingleton<MediaFolderWatcher>();
        services.AddSingleton<ILibraryService, LibraryService>();
        services.AddSingleton<IPlayerService, LocalSound.Features.Player.BassPlayerService>();
        services.AddSingleton<IUserSettingsService, UserSettingsService>();
        services.AddSingleton<IMultiLanguageService, MultiLanguageService>();
        services.AddSingleton<IThemesService, ThemesService>();
        services.AddSingleton<IStatusService, StatusService>();
        services.AddSingleton<IMusicBrainzService, MusicBrainzService>();
        services.AddSingleton<IMissingCoversService, MissingCoversService>();
        services.AddSingleton<ICdRipService, CdRipService>();
        services.AddSingleton<IUsbImportService, UsbImportService>();
        services.AddSingleton<IUsbExportService, UsbExportService>();
        services.AddSingleton<IRadioBrowserClient, RadioBrowserClient>();
        services.AddSingleton<IRadioService, RadioService>();

        // Background library jobs
        services.AddHostedService<BackgroundJobsService>(sp => sp.GetRequiredService<BackgroundJobsService>());
        // The hosted factory above runs only once the container is built, so registering the
        // singleton after it still resolves.
        services.AddSingleton<BackgroundJobsService>();

        // Use Options pattern for our configuration
        services.AddOptions();

        // Bind config
        services.Configure<LocalSoundOptions>(Configuration.GetSection("LocalSound"));
    }

    // This method gets called by the runtime. Use this method to configure the HTTP request pipeline.
    public void Configure(IApplicationBuilder app)
    {
        // Order matters here: the exception middleware comes first so it wraps everything after
        // it, and the gate runs before routing.
        try
        {
            //Catches exceptions of any downstream middleware or controller
            app.UseMiddleware<ExceptionHandlingMiddleware>();

            //Serve static files; assets requested with a version (v) query
            //are cached for a long time, all others are revalidated
            app.UseStaticFiles(new StaticFileOptions
            {
                OnPrepareResponse = context =>
                    context.Context.Response.Headers.CacheControl =
                        context.Context.Request.Query.ContainsKey("v")
                            ? "public, max-age=31536000, immutable"
                            : "no-cache"
            });

            //Gate loopback requests before routing
            app.UseMiddleware<LoopbackGateMiddleware>();

            // In endpoint routing, literal paths such as status/events outrank the status/{code}
            // pattern. So those four reach their own actions instead of index.
            app.UseRouting();

            //Configure endpoints
            app.UseEndpoints(endpoints =>
            {
                //status/events
                endpoints.MapControllerRoute(
                    name: "StatusEventsRoute",
                    pattern: "status/events",
                    defaults:new { controller = "status", action = "events" });

                //status/wake
                endpoints.MapControllerRoute(
                    name: "StatusWakeRoute",
                    pattern: "status/wake",
                    defaults: new { controller = "status", action = "wake" });

                //status/startup
                endpoints.MapControllerRoute(
                    name: "StatusStartupRoute",
                    pattern: "status/startup",
                    defaults: new { controller = "status", action = "startup" });

                //status/dismiss
                endpoints.MapControllerRoute(
                    name: "StatusDismissRoute",
                    pattern: "status/dismiss",
                    defaults: new { controller = "status", action = "dismiss" });

                //status/{code} page
                endpoints.MapControllerRoute(
                    name: "StatusRoute",
                    pattern: "status/{code}",
                    defaults: new { controller = "status", action = "index" });
            
                //Default route
                endpoints.MapControllerRoute(name: "DefaultRoute", pattern: "{controller=layout}/{action=index}");
            });
        }
        catch (Exception ex)
        {
            // A failure while building the pipeline is logged, then rethrown so the host still
            // fails to start.
            ExceptionHandlerService.ExceptionLogFile.logException(ex);
            throw;
        }
    }
}
