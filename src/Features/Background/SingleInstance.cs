using System.Diagnostics;
using System.IO.Pipes;
using System.Text;

namespace LorsaLio.LocalSound.Features.Background
{
  /// <summary>Keeps one process alive per user, and hands a second launch's arguments to the first.</summary>
  public static class SingleInstance
  {
    /// <summary>What became of a second launch: a live instance had already taken the arguments, this one has just
    /// become it, or something hopeless prevented either.</summary>
    public enum Handover { Sent, Acquired, Failed }

    /// <summary>
    /// Scoped to the account name, so each user gets a separate mutex, lock file and pipe. For an
    /// account named x this is LorsaLio.LocalSound.x.
    /// </summary>
    private static readonly string Name = $"LorsaLio.LocalSound.{Environment.UserName}";

    private const int
      HandoverTimeoutMs = 60_000,
      AttemptMs         = 250;

    private static Mutex? _mutex;
    private static FileStream? _lockFile;   // the non-Windows case; it is the holder

    /// <summary>Tries to become the only running instance for this user.</summary>
    public static bool TryAcquire()
    {
      if (!OperatingSystem.IsWindows())
        return TryLockFile();

      // The per-session "Local\" namespace; the machine-wide "Global\" namespace is not reached for, because a
      // standard user cannot create it where a service already has.
      try
      {
        _mutex = new Mutex(initiallyOwned: false, name: "Local" + @"\" + Name);
        try
        {
          // A zero timeout only tests the mutex. False means another process in this session holds
          // it.
          return _mutex.WaitOne(0);
        }
        catch (AbandonedMutexException)
        {
          // The holder died without releasing; this process owns the mutex as of that wait and releases it at exit.
          return true;
        }
      }
      catch (Exception exc) when (exc is UnauthorizedAccessException or IOException or WaitHandleCannotBeOpenedException)
      {
        // The mutex is named for the account, so nothing owned elsewhere, but the namespace that backs it refused us;
        // with no way of telling whose mutex this is, blocking the launch would be worse than an instance beside one.
        _mutex = null;
        return true;
      }
    }

    public static void Release()
    {
      // ReleaseMutex throws ApplicationException when this thread does not own the mutex, as after
      // a failed wait. Disposal still follows.
      try { _mutex?.ReleaseMutex(); }
      catch (ApplicationException) { }

      _mutex?.Dispose();
      _mutex = null;

      _lockFile?.Dispose();
      _lockFile = null;
    }

    /// <summary>Lets <paramref name="arguments" /> reach whichever instance this one failed to become, or becomes
    /// it, by waiting for it to let go.</summary>
    public static Handover SendOrAcquire(string[] arguments, string startupId)
    {
      var elapsed = Stopwatch.StartNew();

      // Each round tries the pipe for up to 250 ms, then waits up to 250 ms for the lock. A holder
      // that is exiting is therefore either reached or replaced.
      while (elapsed.ElapsedMilliseconds < HandoverTimeoutMs)
      {
        if (TrySend(arguments, startupId))
          return Handover.Sent;

        if (TryWaitForLock())
          return Handover.Acquired;
      }

      return Handover.Failed;
    }

    private static bool TryWaitForLock()
    {
      if (!OperatingSystem.IsWindows())
      {
        if (TryLockFile())
          return true;

        Thread.Sleep(AttemptMs);
        return false;
      }

      // With no mutex there is nothing to wait for, so the launch goes ahead as in TryAcquire.
      if (_mutex is null)
        return true;

      try
      {
        return _mutex.WaitOne(AttemptMs);
      }
      catch (AbandonedMutexException)
      {
        return true;
      }
    }

    /// <summary>Takes the lock file, in a directory that belongs to the account.</summary>
    /// <returns><c>true</c> when the lock is held, or when the problem is beyond waiting on.</returns>
    private static bool TryLockFile()
    {
      string path;

      try
      {
        var directory = LockDirectory();
        Directory.CreateDirectory(directory);
        path = Path.Combine(directory, Name + ".lock");
      }
      catch (Exception exc) when (exc is UnauthorizedAccessException or IOException)
      {
        // A lock directory that cannot be made or reached is beyond waiting on, so the launch goes
        // ahead without a lock.
        return true;
      }

      // Exclusive access for as long as this instance lives and no longer; the kernel drops it at any exit.
      try
      {
        // The lock is the open handle with FileShare.None, not the file's existence. A file left
        // by a crashed run blocks nothing, and OpenOrCreate reuses it.
        _lockFile = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
        return true;
      }
      catch (IOException) // another process holds it
      {
        return false;
      }
      catch (UnauthorizedAccessException)
      {
        return true;
      }
    }

    private static string LockDirectory()
    {
      var runtime = Environment.GetEnvironmentVariable("XDG_RUNTIME_DIR");

      // XDG_RUNTIME_DIR is used only when it is absolute and exists. A relative or stale value
      // falls through to the state directory.
      if (!string.IsNullOrEmpty(runtime) && Path.IsPathRooted(runtime) && Directory.Exists(runtime))
        return Path.Combine(runtime, "lorsalio");

      var state = Environment.GetEnvironmentVariable("XDG_STATE_HOME");

      if (string.IsNullOrEmpty(state) || !Path.IsPathRooted(state))
        state = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "state");

      return Path.Combine(state, "lorsalio", "localsound", "locks");
    }

    private static bool TrySend(string[] arguments, string startupId)
    {
      try
      {
        using var client = new NamedPipeClientStream(".", Name, PipeDirection.Out, PipeOptions.CurrentUserOnly);
        client.Connect(AttemptMs);
        using var writer = new StreamWriter(client, new UTF8Encoding(false));
        // The first line is the startup id, then one argument per line. The receiver trims each
        // argument and drops blank ones, and an argument containing a newline arrives as several.
        writer.Write(startupId + '\n' + string.Join('\n', arguments));
        return true;
      }
      catch (Exception exc) when (exc is TimeoutException or IOException or UnauthorizedAccessException)
      {
        return false; // the holder is gone or dying; the loop retries against its successor
      }
    }

    /// <summary>Waits for another instance to connect and hand over its arguments, answering to
    /// <paramref name="cancellationToken" />.</summary>
    public static async Task<(string StartupId, string[] Arguments)> ReceiveAsync(CancellationToken cancellationToken)
    {
      // A single pipe instance serves one sender per call, so the caller must call again for the
      // next launch.
      using var server = new NamedPipeServerStream(Name, PipeDirection.In, 1,
        PipeTransmissionMode.Byte, PipeOptions.CurrentUserOnly | PipeOptions.Asynchronous);

      await server.WaitForConnectionAsync(cancellationToken);

      using var reader = new StreamReader(server, Encoding.UTF8);

      // Reads until the sender disposes its writer, so the message needs no length prefix.
      var text = await reader.ReadToEndAsync(cancellationToken);
      var newline = text.IndexOf('\n');
      var startupId = (newline < 0 ? text : text[..newline]).Trim();

      string[] arguments = newline < 0
        ? []
        : text[(newline + 1)..].Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

      return (startupId.Length == 0 ? null! : startupId, arguments);
    }
  }
}
