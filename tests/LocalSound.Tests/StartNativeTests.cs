/*
 * Tests the Linux start-up paths that run before or without a window. These are the handler that
 * turns a native-library load failure into a notice, the reading of the launcher's startup id from
 * the environment, and a full windowed start of the built program in a child process with no
 * display set. The in-process tests change process-wide environment variables through
 * EnvironmentScope, which puts the old values back on dispose, and use KeyEchoStrings to see which
 * localized keys the code asks for. The child-process test finds the program's DLL beside the test
 * build and reads the expected notice text from that build's English language file.
 */
using System.Diagnostics;
using System.Globalization;
using System.Text.Json;
using LorsaLio.LocalSound.Features.Background;
using LorsaLio.LocalSound.Features.ExceptionHandler;
using LorsaLio.LocalSound.Features.MultiLanguage;
using Microsoft.AspNetCore.Html;

namespace LorsaLio.LocalSound.Tests;

/// <summary>
/// The Linux start-up helpers: the missing-WebKit notice, the startup id, and the windowed start on a
/// machine that can't load Photino's native library.
/// </summary>
public class StartNativeTests
{
    [Fact]
    public void MissingWebKitNoticeTakesPhotinosWrappedLoadFailureOnly()
    {
        // The fresh config folder makes the exception log written by the handler the only file in
        // its log folder, so Single below succeeds; both display variables are cleared for the
        // test and restored on dispose.
        using var env = new EnvironmentScope(("XDG_CONFIG_HOME", NewTempFolder()), ("DISPLAY", null), ("WAYLAND_DISPLAY", null));
        var strings = new KeyEchoStrings();
        // The accepted shape: an ApplicationException whose inner exception is a
        // DllNotFoundException naming Photino.Native.
        var wrapped = new ApplicationException("Native code exception. Error # 0  See inner exception for details.",
            new DllNotFoundException("Unable to load shared library 'Photino.Native' or one of its dependencies."));

        Assert.True(MissingWebKitNotice.TryHandle(wrapped, strings));
        // KeyEchoStrings records one entry per lookup, so this proves the notice key was asked for
        // exactly once.
        Assert.Equal(["startup/missingWebKit"], strings.Keys);
        string log = File.ReadAllText(Directory.GetFiles(ExceptionHandlerService.ExceptionLogFile.Folder).Single());
        // The echo format is "key: arguments", so this line shows that the inner loader message
        // was passed as the notice's argument and written to the log.
        Assert.Contains("startup/missingWebKit: Unable to load shared library 'Photino.Native'", log);

        // Neither an unrelated exception pair nor the Photino wrapper without a
        // DllNotFoundException inside is handled, and the key count staying at one shows that
        // rejected cases ask for no text.
        Assert.False(MissingWebKitNotice.TryHandle(new InvalidOperationException("x", new IOException("y")), strings));
        Assert.False(MissingWebKitNotice.TryHandle(new ApplicationException("Native code exception"), strings));
        Assert.Single(strings.Keys);
    }

    [Fact]
    public void LaunchStartupIdPrefersTheX11IdAndConsumesBoth()
    {
        using var env = new EnvironmentScope(("DESKTOP_STARTUP_ID", "launcher_TIME42"), ("XDG_ACTIVATION_TOKEN", "token"));
        // With both variables set, the X11 DESKTOP_STARTUP_ID is returned and both are removed, so
        // an immediate second call finds nothing and returns the empty string.
        Assert.Equal("launcher_TIME42", GtkActivation.LaunchStartupId());
        Assert.Null(Environment.GetEnvironmentVariable("DESKTOP_STARTUP_ID"));
        Assert.Null(Environment.GetEnvironmentVariable("XDG_ACTIVATION_TOKEN"));
        Assert.Equal("", GtkActivation.LaunchStartupId());

        // With only the Wayland activation token present, that token is returned.
        Environment.SetEnvironmentVariable("XDG_ACTIVATION_TOKEN", "wayland");
        Assert.Equal("wayland", GtkActivation.LaunchStartupId());
    }

    /// <summary>
    /// This machine lacks WebKitGTK or the glibc that Photino.Native needs: the windowed start must
    /// end cleanly with the notice, not crash.
    /// </summary>
    [Fact]
    public async Task WindowedStartWithoutPhotinoNativeEndsWithTheNotice()
    {
        string dll = ProgramDll();
        var start = new ProcessStartInfo("dotnet", [dll])
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            WorkingDirectory = Path.GetTempPath(),
        };
        // Fresh config and runtime folders keep the child away from any real user state; with
        // DISPLAY and WAYLAND_DISPLAY removed, no window can open, and LC_ALL fixes the locale for
        // the English text matched below.
        start.Environment["XDG_CONFIG_HOME"] = NewTempFolder();
        start.Environment["XDG_RUNTIME_DIR"] = NewTempFolder();
        start.Environment["LC_ALL"] = "C.UTF-8";
        start.Environment.Remove("DISPLAY");
        start.Environment.Remove("WAYLAND_DISPLAY");
        using var process = Process.Start(start)!;
        // Both pipes are read concurrently before waiting for exit, because a child that fills an
        // unread pipe buffer would block and never exit.
        Task<string> stdout = process.StandardOutput.ReadToEndAsync();
        Task<string> stderr = process.StandardError.ReadToEndAsync();
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(90));
        try
        {
            // After 90 seconds the token cancels the wait and throws; the finally block then kills
            // the whole process tree so no child is left running.
            await process.WaitForExitAsync(timeout.Token);
        }
        finally
        {
            if (!process.HasExited)
                process.Kill(entireProcessTree: true);
        }

        string errors = await stderr;
        // The failure message carries the exit code, stderr and stdout so a failed run can be
        // diagnosed from the test output alone.
        Assert.True(process.ExitCode == 0, $"exit {process.ExitCode}\n{errors}\n{await stdout}");
        Assert.DoesNotContain("Unhandled exception", errors);
        // The notice's English text, up to the loader's reason that it quotes.
        string strings = Path.Combine(Path.GetDirectoryName(dll)!, "Features", "MultiLanguage", "Languages", "en.json");
        string notice = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(strings))!["startup/missingWebKit"];
        // Only the text before the first {0} placeholder is matched, because the rest is the
        // loader's reason; a value "X {0}" would be matched by "X ".
        Assert.Contains(notice.Split("{0}")[0], errors);
        // The quoted reason must name either the WebKitGTK library or a GLIBC requirement.
        Assert.Matches("libwebkit2gtk|GLIBC", errors);
    }

    /// <summary>The program as built beside this test build (same configuration).</summary>
    private static string ProgramDll()
    {
        // TrimEnd drops the trailing separator so Name is the last folder rather than empty. The
        // test output is taken to sit in bin/<configuration>/<framework>, so the parent's name
        // gives the configuration and the folder's own name is reused under src/bin.
        var testBin = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
        string configuration = testBin.Parent!.Name;
        DirectoryInfo root = testBin;
        // Climbs parent folders until one holds LocalSound.slnx, which is taken as the repository
        // root.
        while (!File.Exists(Path.Combine(root.FullName, "LocalSound.slnx")))
            root = root.Parent!;
        return Path.Combine(root.FullName, "src", "bin", configuration, testBin.Name, "LocalSound.dll");
    }

    /// <summary>
    /// Each call creates a new uniquely named folder under the system temp path, so tests never
    /// share config or runtime folders.
    /// </summary>
    private static string NewTempFolder() => Directory.CreateTempSubdirectory("localsound-test-").FullName;

    /// <summary>Sets environment variables and puts the old values back.</summary>
    private sealed class EnvironmentScope : IDisposable
    {
        private readonly (string Name, string? Value)[] _saved;

        public EnvironmentScope(params (string Name, string? Value)[] variables)
        {
            // The current values are captured before anything is changed; an unset variable is
            // saved as null, and writing null back in Dispose removes it again.
            _saved = variables.Select(v => (v.Name, Environment.GetEnvironmentVariable(v.Name))).ToArray();
            foreach (var (name, value) in variables)
                Environment.SetEnvironmentVariable(name, value);
        }

        public void Dispose()
        {
            foreach (var (name, value) in _saved)
                Environment.SetEnvironmentVariable(name, value);
        }
    }

    /// <summary>Answers each key with itself and its arguments, noting the keys asked for.</summary>
    private sealed class KeyEchoStrings : IMultiLanguageService
    {
        public List<string> Keys { get; } = [];

        /// <summary>
        /// Returns "key: arg1, arg2" and records the key, so callers can check both which key was
        /// used and which arguments were passed.
        /// </summary>
        public string GetValue(string key, params string[] arguments)
        {
            Keys.Add(key);
            return $"{key}: {string.Join(", ", arguments)}";
        }

        /// <summary>
        /// The fallback and HTML lookups go through GetValue, so they are recorded in Keys as well.
        /// </summary>
        public string GetFallbackValue(string key, params string[] arguments) => GetValue(key, arguments);
        public HtmlString GetValueHtml(string key, params string[] arguments) => new(GetValue(key, arguments));
        public string CurrentLanguageCode { get; set; } = "en";
        public List<Language> SupportedLanguages => [];
        public CultureInfo CurrentCulture => CultureInfo.InvariantCulture;
        public void ApplyCulture() { }
    }
}
