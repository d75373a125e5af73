using System.Globalization;

namespace LorsaLio.LocalSound.Features.Background
{
  // Watches that the window's page comes up: when no poll from it arrives in time, it warns, loads the page again
  // where it can, and warns once more if that did not help either.
  public class SplashWatchdog
  {
    // Well past a normal window load.
    public static readonly TimeSpan DefaultTimeout = TimeSpan.FromSeconds(15);

    private readonly TimeSpan _timeout;
    /// <summary>
    /// Manual reset: once the page has polled, every later wait returns at once.
    /// </summary>
    private readonly ManualResetEventSlim _polled = new(false);
    private int _served;

	  public SplashWatchdog(TimeSpan timeout)
	  {
		  _timeout = timeout;
	  }

    // Marks that the page's splash has been requested.
    public void NoteServed()
    {
      Volatile.Write(ref _served, 1);
    }
    public void NotePolled()
    {
      _polled.Set();
    }
    // Returns once the page has come up, or once the wait has been given up on and, where there is one to give it,
    // has been loaded again and given up on again. Blocks.
    public void Watch(Action? reload, Action<string> warn, Func<string?>? describeWebProcesses,
      CancellationToken stopping)
    {
      // Cancellation also makes WaitForPoll return false. Checking it here keeps shutdown from
      // being reported as a failed load.
      if (WaitForPoll(stopping) || stopping.IsCancellationRequested)
        return;

      // Whole seconds only, so the default reads "15" and 1.5 s would read "1".
      var seconds = ((int)_timeout.TotalSeconds).ToString(CultureInfo.InvariantCulture);
      var page = Describe(describeWebProcesses);

      warn("The window's page didn't come up within " + seconds + " s. " + page +
        (reload is null ? "" : " Loading it again."));

      if (reload is null)
        return;

      reload();

      // A fresh full timeout, counted from the reload.
      var polled = WaitForPoll(stopping);

      if (stopping.IsCancellationRequested)
        return;

      warn(polled
        ? "The window's page came up after it was loaded again."
        : "The window's page still didn't come up " + seconds + " s after it was loaded again. " + Describe(describeWebProcesses));
    }
    // Returns false rather than letting the cancellation escape.
    private bool WaitForPoll(CancellationToken stopping)
    {
      try
      {
        return _polled.Wait(_timeout, stopping);
      }
      catch (OperationCanceledException)
      {
        return false;
      }
    }
    // "Requested" rather than "served": the mark is set when the splash is asked for, whether or not the page
    // receives it.
    private string Describe(Func<string?>? describeWebProcesses)
	{
		string message = "Splash requested: " + ( Volatile.Read(ref _served) == 1 ? "yes" : "no" ) + ".";
		string? description = describeWebProcesses?.Invoke();

		if (!string.IsNullOrEmpty(description))
			return message + " " + description;

		return message;
	}

    // Names the WebKit processes that are this process's own descendants: told apart that way, leftover browsers from
    // earlier runs of this process, or from another one entirely, are not mistaken for it. Null outside Linux.
    public static string? DescribeWebKitProcesses()
    {
		if (!OperatingSystem.IsLinux())
			return null;

		try
		{
			var processes = new Dictionary<int, ProcStat>();

			foreach (var dir in Directory.EnumerateDirectories("/proc"))
			{
				// Only numeric entries of /proc are processes. NumberStyles.None also rejects
				// signs and spaces.
				if (!int.TryParse(Path.GetFileName(dir), NumberStyles.None, CultureInfo.InvariantCulture, out var pid))
					continue;

				// A process may exit between listing and reading. Its entry is then skipped rather
				// than failing the whole scan.
				try
				{
					if (TryParseStat(File.ReadAllText(Path.Combine(dir, "stat")), out var stat))
						processes[pid] = stat;
				}
				catch (IOException) { }
				catch (UnauthorizedAccessException) { }
			}

			var found = new List<string>();
			foreach (var pid in FindWebKitDescendants(Environment.ProcessId, processes))
				found.Add(processes[pid].Name + " " + pid.ToString(CultureInfo.InvariantCulture) + " (" + processes[pid].State + ")");

			return found.Count == 0
				? "WebKit processes: none."
				: "WebKit processes: " + string.Join(", ", found) + ".";
		}
		catch (Exception exc)
		{
			// Any other failure, such as an unreadable /proc, is reported in the text instead of
			// thrown.
			return "WebKit processes: unknown (" + exc.Message + ").";
		}
	}
    // Which of the processes given are WebKit's, and descended from this one? A descendant must descend from its own
    // parent, so the walk runs forwards from here and can neither loop nor wander into an unrelated tree. Public so
    // it can be verified from outside.
	public static IEnumerable<int> FindWebKitDescendants(int rootPid,
    IReadOnlyDictionary<int, ProcStat> processes)
	{
		// Maps parent pid to its children in ascending order, so the same snapshot always yields
		// the same order.
		var children = processes.GroupBy(pair => pair.Value.ParentPid, kvp => kvp.Key)
			.ToDictionary(group => group.Key, group => group.OrderBy(pid => pid).ToList());

    var found = new List<int>();
    var unvisited = new Queue<int>();
    // Each pid is queued at most once.
    var visited = new HashSet<int> { rootPid };

    unvisited.Enqueue(rootPid);

    while (unvisited.Count > 0)
    {
      if (!children.TryGetValue(unvisited.Dequeue(), out var subs))
        continue;

      foreach (var pid in subs)
      {
        if (!visited.Add(pid))
          continue;

        // Ordinal prefix match on comm, which the kernel truncates to 15 bytes. WebKitWebProcess
        // and WebKitNetworkProcess both still match.
        if (processes[pid].Name.StartsWith("WebKit", StringComparison.Ordinal))
          found.Add(pid);

        unvisited.Enqueue(pid);
      }
    }

    return found;
  }

  // The fields of /proc/<pid>/stat this needs: the kernel's comm, the one-letter state and the parent's pid.
  public readonly record struct ProcStat(string Name, char State, int ParentPid);

  // The fields of /proc/<pid>/stat after the closing paren of the command; whatever follows the parent's pid is
  // ignored. The paren is searched from the right, because a comm is written in parentheses and a process may put
  // one in its own name.
	public static bool TryParseStat(string line, out ProcStat stat)
	{
		stat = default;

		if (string.IsNullOrEmpty(line))
			return false;

		var open = line.IndexOf('(');
		var close = line.LastIndexOf(')');

		// close < open also rejects a line whose only ')' comes before its '('.
		if (open < 0 || close < open)
			return false;

		// For "42 (a b) S 7 42", the fields are "S", "7" and "42", giving state S and parent 7.
		// The space inside the name splits nothing.
		var fields = line[(close + 1)..].Split(' ', StringSplitOptions.RemoveEmptyEntries);
	  if (fields.Length < 2 || fields[0].Length != 1
	    || !int.TryParse(fields[1], NumberStyles.None, CultureInfo.InvariantCulture, out var parentPid))
	    return false;

	  stat = new ProcStat(line[(open + 1)..close], fields[0][0], parentPid);

	  return true;
	}
 }
}
