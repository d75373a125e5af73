/*
 * Watches the library's source folders for new files and folders, gathers their paths in pending
 * sets, and after a quiet spell of DebounceMilliseconds hands them to the background jobs as one
 * NewMediaBatch. Apply and Dispose swap the watcher set under _gate and bump _generation, then
 * queue the real enabling and disposing of FileSystemWatchers on a one-at-a-time task chain. Each
 * batch carries its generation, and Consider, RetrySettlingDirectory and Forget ignore an older
 * one, so work from replaced settings dies out. Files not ready yet and folders still settling go
 * back into the pending sets for another look.
 */
using LorsaLio.LocalSound.Features.Background;
using LorsaLio.LocalSound.Features.MultiLanguage;
using LorsaLio.LocalSound.Features.Status;
using LorsaLio.LocalSound.Features.UserSettings;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace LorsaLio.LocalSound.Features.Library
{
	/// <summary>
	/// Keeps an eye on the music folders and queues media file paths that appear while the library is running.
	/// </summary>
	public class MediaFolderWatcher : IDisposable
	{
		public const int DebounceMilliseconds = 1500;
		public const int MaxAttempts = 40;
		private const int OverflowCooldownSeconds = 30;
		/// <summary>
		/// Used by IsUnder for its prefix test, so on Linux "/Music/a" is not under "/music" while
		/// on other platforms it is.
		/// </summary>
		public static StringComparison PathComparison { get; } = RuntimeInformation.IsOSPlatform(OSPlatform.Linux) ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;

		private readonly ILogger<MediaFolderWatcher> _logger;
		private readonly IServiceProvider _serviceProvider;
		private readonly Timer _timer;
		/// <summary>
		/// Bumped by every Apply and by Dispose; old watchers, batches and retries compare their
		/// own value against it and back off when it differs.
		/// </summary>
		private int _generation;
		private bool _disposed;
		private readonly object _gate = new object();
		private readonly List<FileSystemWatcher> _watchers = new List<FileSystemWatcher>();
		private readonly List<WatchTarget> _targets = new List<WatchTarget>();
		private readonly HashSet<string> _pendingFiles = new HashSet<string>(LibraryService.FolderPathComparer);
		private readonly HashSet<string> _pendingDirectories = new HashSet<string>(LibraryService.FolderPathComparer);
		private readonly HashSet<string> _pendingSettlingDirectories = new HashSet<string>(LibraryService.FolderPathComparer);
		/// <summary>
		/// Counts tries per path for both files and settling folders; a file's count goes back to
		/// zero whenever its size changes.
		/// </summary>
		private readonly Dictionary<string, int> _attempts = new Dictionary<string, int>(LibraryService.FolderPathComparer);
		/// <summary>
		/// Last size seen per file, so Consider can tell whether a file held still between two
		/// looks.
		/// </summary>
		private readonly Dictionary<string, long> _sizes = new Dictionary<string, long>(LibraryService.FolderPathComparer);
		private readonly object _workGate = new object();
		/// <summary>
		/// Tail of the task chain that Enqueue extends, so starting and stopping watchers runs one
		/// step at a time in call order.
		/// </summary>
		private Task _work = Task.CompletedTask;
		/// <summary>
		/// MinValue so the first overflow is always acted on.
		/// </summary>
		private DateTime _lastOverflowUtc = DateTime.MinValue;

		public MediaFolderWatcher(ILogger<MediaFolderWatcher> logger, IServiceProvider serviceProvider)
		{
			_logger = logger;
			_serviceProvider = serviceProvider;
			// Created stopped; ArmTimer starts it as a one-shot with no period, so it fires once
			// per quiet spell.
			_timer = new Timer(OnTimer, null, Timeout.Infinite, Timeout.Infinite);
		}

		/// <summary>
		/// Stops any current watches, stays stopped when not enabled or has no library, and starts watching each source folder that asks for it.
		/// </summary>
		public void Apply(Library library, bool enabled)
		{
			int generation;
			List<FileSystemWatcher> retired = null;
			List<FileSystemWatcher> started = null;
			List<string> failed = new List<string>();

			lock (_gate)
			{
				if (_disposed)
				{
					return;
				}

				// Bumping first makes any queued StartAndRetire of an earlier call stop enabling
				// its watchers and makes batches of the old generation be dropped.
				_generation++;
				// The old watchers are handed to the work chain to be disposed, and the pending
				// paths and retry counts of the old setup are thrown away.
				retired = new List<FileSystemWatcher>(_watchers);
				_watchers.Clear();
				_targets.Clear();
				_pendingFiles.Clear();
				_pendingDirectories.Clear();
				_pendingSettlingDirectories.Clear();
				_attempts.Clear();
				_sizes.Clear();
				_timer.Change(Timeout.Infinite, Timeout.Infinite);

				if (enabled && library?.TracksSourceFolders != null)
				{
					foreach (TracksSourceFolder folder in library.TracksSourceFolders)
					{
						if (folder.WatchForNewFiles)
						{
							TryCreateWatcher(folder, failed);
						}
					}

					// Watchers are only built here, with events still off; StartAndRetire turns
					// them on outside the lock.
					started = new List<FileSystemWatcher>(_watchers);
				}

				generation = _generation;
			}

			// Only picks which line StartAndRetire logs.
			bool on = enabled && library != null;
			Enqueue(() => StartAndRetire(retired, started, failed, generation, on));
		}

		private void StartAndRetire(List<FileSystemWatcher> retired, List<FileSystemWatcher> started, List<string> failed, int generation, bool on)
		{
			// Old watchers are stopped before any new one is enabled, so the two sets never raise
			// events at the same time.
			Retire(retired);
			if (started != null)
			{
				foreach (FileSystemWatcher watcher in started)
				{
					lock (_gate)
					{
						// A newer Apply or Dispose has run; the watchers not yet started were
						// still in _watchers when it copied them, so it retires them.
						if (_disposed || _generation != generation)
						{
							return;
						}
					}

					try
					{
						watcher.EnableRaisingEvents = true;
					}
					catch (Exception ex)
					{
						// A watcher that fails to start is disposed and its root dropped from
						// _targets, so FindTarget no longer maps paths to it, and the root joins
						// the failures to report.
						string path = watcher.Path;
						_logger.LogWarning(ex, "Can't watch {Path} for new files", path);
						failed.Add(path);
						Retire(new List<FileSystemWatcher> { watcher });
						lock (_gate)
						{
							_watchers.Remove(watcher);
							_targets.RemoveAll(target => LibraryService.FolderPathComparer.Equals(target.Root, path));
						}
					}
				}
			}

			ReportFailures(failed);
			int count = 0;
			lock (_gate)
			{
				if (_generation != generation)
				{
					return;
				}

				count = _watchers.Count;
			}

			if (!on)
			{
				_logger.LogInformation("Music folder watch is off");
				return;
			}

			_logger.LogInformation("Watching {Count} music folders for new files", count);
		}

		/// <summary>
		/// Reads the WatchMediaFolders setting from user settings and turns the watch on or off.
		/// </summary>
		public void Resync()
		{
			IUserSettingsService settings = _serviceProvider.GetService<IUserSettingsService>();
			ILibraryService libraries = _serviceProvider.GetService<ILibraryService>();
			// A missing settings or library service counts as watching off or as no library.
			bool enabled = settings != null && settings.UserSettings.WatchMediaFolders;
			Library library = libraries != null && libraries.HasLibrary ? libraries.Library : null;
			Apply(library, enabled);
		}

		/// <summary>
		/// True while this generation of watches is alive and nothing has been disposed.
		/// </summary>
		public bool IsCurrent(int generation)
		{
			lock (_gate)
			{
				return !_disposed && generation == _generation;
			}
		}

		/// <summary>
		/// Looks at the current size and readability of a file that just appeared.
		/// </summary>
		public MediaFileReadiness Consider(int generation, string path, long size, bool readable)
		{
			lock (_gate)
			{
				if (_disposed || generation != _generation)
				{
					return MediaFileReadiness.Drop;
				}

				// A file is ready only when readable, non-empty and the same size at two looks in
				// a row: a first look at 4096 bytes gives Wait, a next readable look at 4096 gives
				// Import, a look at 8192 instead resets the count and waits again.
				bool hasPrevious = _sizes.ContainsKey(path);
				long previous = hasPrevious ? _sizes[path] : 0;
				_sizes[path] = size;
				bool stable = hasPrevious && previous == size;

				if (readable && stable && size > 0)
				{
					return MediaFileReadiness.Import;
				}

				int attempts = 0;
				_attempts.TryGetValue(path, out attempts);
				// Tries only count while the size holds still, so a file stuck unreadable or empty
				// at an unchanging size is dropped on the 40th such look; with 1500 ms between
				// looks that is about a minute.
				if (stable)
				{
					attempts++;
				}
				else
				{
					// The size changed or was not known yet, so start over while it settles.
					attempts = 0;
				}

				if (stable && attempts >= MaxAttempts)
				{
					_attempts.Remove(path);
					_sizes.Remove(path);
					_logger.LogInformation("Stopped waiting for {Path}", path);
					return MediaFileReadiness.Drop;
				}

				// Putting the path back into _pendingFiles makes the next batch look at it again.
				_attempts[path] = attempts;
				_pendingFiles.Add(path);
				ArmTimer();
				return MediaFileReadiness.Wait;
			}
		}

		/// <summary>
		/// Queues a folder that is still settling for another look, giving up after MaxAttempts tries.
		/// </summary>
		public void RetrySettlingDirectory(int generation, string path)
		{
			lock (_gate)
			{
				if (_disposed || generation != _generation)
				{
					return;
				}

				int attempts = 0;
				_attempts.TryGetValue(path, out attempts);
				// Tries go 1, 2, and so on, and the call that reaches MaxAttempts gives up, so a
				// folder is queued again at most 39 times.
				attempts++;
				if (attempts >= MaxAttempts)
				{
					_attempts.Remove(path);
					_logger.LogInformation("Stopped scanning {Path} for new files", path);
					return;
				}

				_attempts[path] = attempts;
				_pendingSettlingDirectories.Add(path);
				ArmTimer();
			}
		}

		/// <summary>
		/// Drops the attempts and size kept for a path.
		/// </summary>
		public void Forget(int generation, string path)
		{
			lock (_gate)
			{
				// For an older generation it does nothing, since Apply has already cleared both
				// tables.
				if (generation != _generation)
				{
					return;
				}

				_attempts.Remove(path);
				_sizes.Remove(path);
			}
		}

		public void Dispose()
		{
			List<FileSystemWatcher> retired;
			lock (_gate)
			{
				if (_disposed)
				{
					return;
				}

				_disposed = true;
				// Bumping the generation makes a running StartAndRetire stop and makes batches
				// still in flight be dropped.
				_generation++;
				retired = new List<FileSystemWatcher>(_watchers);
				_watchers.Clear();
				_targets.Clear();
				_pendingFiles.Clear();
				_pendingDirectories.Clear();
				_pendingSettlingDirectories.Clear();
				_attempts.Clear();
				_sizes.Clear();
				_timer.Change(Timeout.Infinite, Timeout.Infinite);
			}

			// Disposing goes through the chain so it runs after any StartAndRetire already queued
			// rather than alongside it; the timer is disposed right away.
			Enqueue(() => Retire(retired));
			_timer.Dispose();
		}

		private void Enqueue(Action action)
		{
			lock (_workGate)
			{
				// Each action runs on the default scheduler after the previous one ends; with
				// TaskContinuationOptions.None a continuation runs whatever the antecedent's
				// outcome, and the catch logs a failing action.
				_work = _work.ContinueWith(_ =>
				{
					try
					{
						action();
					}
					catch (Exception ex)
					{
						_logger.LogWarning(ex, "Couldn't start or stop the music folder watch");
					}
				}, CancellationToken.None, TaskContinuationOptions.None, TaskScheduler.Default);
			}
		}

		/// <summary>
		/// Whether a path is a folder or file that is the root itself or lives under it.
		/// </summary>
		public static bool IsUnder(string path, string root)
		{
			if (string.IsNullOrEmpty(path) || string.IsNullOrEmpty(root))
			{
				return false;
			}

			if (LibraryService.FolderPathComparer.Equals(path, root))
			{
				return true;
			}

			// Root "/music" becomes prefix "/music/", so "/music/a.mp3" is under it and
			// "/music2/a.mp3" is not; a root already ending in the separator is used as it is.
			string prefix = root[root.Length - 1] == Path.DirectorySeparatorChar ? root : root + Path.DirectorySeparatorChar;
			return path.StartsWith(prefix, PathComparison);
		}

		/// <summary>
		/// The source folder a path lives in, preferring the deepest root when folders are nested.
		/// </summary>
		public static TracksSourceFolder FindSourceFolder(IEnumerable<TracksSourceFolder> folders, string path)
		{
			if (folders == null || string.IsNullOrEmpty(path))
			{
				return null;
			}

			TracksSourceFolder found = null;
			int foundLength = -1;
			foreach (TracksSourceFolder folder in folders)
			{
				string root;
				if (!LibraryService.TryNormalizeFolderPath(folder.AbsoluteFolderPath, out root) || !IsUnder(path, root))
				{
					continue;
				}

				// The longest matching root wins: with roots /music and /music/live,
				// /music/live/x.flac goes to /music/live; a folder whose path can't be normalized
				// is skipped.
				if (root.Length > foundLength)
				{
					found = folder;
					foundLength = root.Length;
				}
			}

			return found;
		}

		/// <summary>
		/// Whether a file name ends with one of the comma separated wild card extensions.
		/// </summary>
		public static bool MatchesExtension(string fileName, string wildcardList)
		{
			if (string.IsNullOrEmpty(fileName) || string.IsNullOrEmpty(wildcardList))
			{
				return false;
			}

			// "*.mp3, flac, *" yields ".mp3" and ".flac", while the bare "*" empties out and is
			// skipped; "Song.MP3" matches because the ending test ignores case.
			foreach (string part in wildcardList.Split(','))
			{
				string extension = part.Trim();
				if (extension.Length == 0)
				{
					continue;
				}

				if (extension.StartsWith("*", StringComparison.Ordinal))
				{
					extension = extension.Substring(1);
				}

				if (extension.Length == 0)
				{
					continue;
				}

				if (!extension.StartsWith(".", StringComparison.Ordinal))
				{
					extension = "." + extension;
				}

				if (fileName.EndsWith(extension, StringComparison.OrdinalIgnoreCase))
				{
					return true;
				}
			}

			return false;
		}

		private void TryCreateWatcher(TracksSourceFolder folder, List<string> failed)
		{
			string root;
			if (!LibraryService.TryNormalizeFolderPath(folder.AbsoluteFolderPath, out root))
			{
				return;
			}

			// A missing folder is skipped without being added to the failures.
			if (!Directory.Exists(root))
			{
				_logger.LogInformation("Music folder is not there, not watching {Path}", root);
				return;
			}

			try
			{
				// Events stay off until StartAndRetire sets EnableRaisingEvents; Filter "*" lets
				// every name through, and OnCreated checks extensions against the folder's own
				// list.
				var watcher = new FileSystemWatcher(root)
				{
					Filter = "*",
					IncludeSubdirectories = folder.Recursive,
					NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.CreationTime,
					InternalBufferSize = 64 * 1024
				};
				watcher.Created += OnCreated;
				watcher.Error += OnError;
				_watchers.Add(watcher);
				// The target keeps the normalized root so OnCreated can map an event path back to
				// its folder's settings.
				_targets.Add(new WatchTarget
				{
					Root = root,
					Recursive = folder.Recursive,
					Extensions = folder.IncludeExtensionWildCardList
				});
			}
			catch (Exception ex)
			{
				_logger.LogWarning(ex, "Can't watch {Path} for new files", root);
				failed.Add(root);
			}
		}

		private void OnCreated(object sender, FileSystemEventArgs e)
		{
			try
			{
				var watcher = sender as FileSystemWatcher;
				if (watcher == null || string.IsNullOrEmpty(e.FullPath) || !TryNormalize(e.FullPath, out string full))
				{
					return;
				}

				// The disk check runs before taking _gate so the lock isn't held across
				// file-system calls; a failed check counts as not a folder.
				bool isDir = false;
				try
				{
					isDir = Directory.Exists(full);
				}
				catch (Exception)
				{
					isDir = false;
				}

				lock (_gate)
				{
					// Events from a watcher that Apply or Dispose has already taken out are
					// ignored.
					if (_disposed || !_watchers.Contains(watcher))
					{
						return;
					}

					var target = FindTarget(full);
					if (target == null)
					{
						return;
					}

					string name = Path.GetFileName(full);
					if (MatchesExtension(name, target.Extensions))
					{
						// A non-recursive folder only takes files directly in its root: with root
						// /music, /music/a.mp3 is queued but /music/sub/a.mp3 is not.
						if (!target.Recursive)
						{
							string parent = Path.GetDirectoryName(full);
							if (!LibraryService.FolderPathComparer.Equals(parent, target.Root))
							{
								return;
							}
						}

						_pendingFiles.Add(full);
						ArmTimer();
						return;
					}

					// In a recursive folder a new subfolder, or any name with no extension, is
					// queued to be scanned as a settling folder; the root itself is never queued
					// this way.
					if (target.Recursive && !LibraryService.FolderPathComparer.Equals(full, target.Root))
					{
						if (isDir || string.IsNullOrEmpty(Path.GetExtension(full)))
						{
							_pendingSettlingDirectories.Add(full);
							ArmTimer();
						}
					}
				}
			}
			catch (Exception ex)
			{
				_logger.LogWarning(ex, "Couldn't queue a new file from the music folder watch");
			}
		}

		private void OnError(object sender, ErrorEventArgs e)
		{
			_logger.LogWarning(e.GetException(), "Music folder watch missed some new files and will look for them");
			lock (_gate)
			{
				var watcher = sender as FileSystemWatcher;
				if (_disposed || watcher == null || !_watchers.Contains(watcher))
				{
					return;
				}

				// Errors within 30 seconds of the last handled one are only logged; otherwise
				// every watched root, not just this watcher's, is queued for a full look.
				if (DateTime.UtcNow - _lastOverflowUtc < TimeSpan.FromSeconds(OverflowCooldownSeconds))
				{
					return;
				}

				_lastOverflowUtc = DateTime.UtcNow;
				foreach (var target in _targets)
				{
					_pendingDirectories.Add(target.Root);
				}

				ArmTimer();
			}
		}

		private void OnTimer(object state)
		{
			NewMediaBatch batch;
			lock (_gate)
			{
				// A firing with nothing pending sends no job.
				if (_disposed || (_pendingFiles.Count == 0 && _pendingDirectories.Count == 0 && _pendingSettlingDirectories.Count == 0))
				{
					return;
				}

				// The sets are copied and cleared under the lock, so paths that arrive while the
				// job runs start a new batch, and the stamped generation lets later calls back
				// into Consider and the others be dropped after an Apply.
				batch = new NewMediaBatch
				{
					Generation = _generation,
					Files = new List<string>(_pendingFiles),
					Directories = new List<string>(_pendingDirectories),
					SettlingDirectories = new List<string>(_pendingSettlingDirectories)
				};
				_pendingFiles.Clear();
				_pendingDirectories.Clear();
				_pendingSettlingDirectories.Clear();
			}

			try
			{
				_serviceProvider.GetService<BackgroundJobsService>()?.AddJob(new BackgroundJob(BackgroundJobType.AddNewMediaFiles, batch));
			}
			catch (Exception ex)
			{
				_logger.LogWarning(ex, "Couldn't queue new media files");
			}
		}

		private WatchTarget FindTarget(string path)
		{
			WatchTarget found = null;
			int foundLength = -1;
			foreach (var target in _targets)
			{
				if (IsUnder(path, target.Root) && target.Root.Length > foundLength)
				{
					found = target;
					foundLength = target.Root.Length;
				}
			}

			return found;
		}

		private void ArmTimer()
		{
			if (_timer != null)
			{
				// Each call restarts the countdown, so events at 0, 1000 and 2000 ms yield one
				// firing at 3500 ms.
				_timer.Change(DebounceMilliseconds, Timeout.Infinite);
			}
		}

		private void ReportFailures(List<string> failed)
		{
			if (failed == null || failed.Count == 0)
			{
				return;
			}

			try
			{
				IStatusService status = _serviceProvider.GetService<IStatusService>();
				IMultiLanguageService lang = _serviceProvider.GetService<IMultiLanguageService>();
				if (status == null || lang == null)
				{
					return;
				}

				// Two source folders that normalize to the same failed root give only one message.
				var reported = new HashSet<string>(LibraryService.FolderPathComparer);
				foreach (string path in failed)
				{
					if (reported.Add(path))
					{
						status.AddMessage(MessageType.Warning, lang.GetValue("status/libraryWatchFailed", path), 2, 5);
					}
				}
			}
			catch (Exception ex)
			{
				_logger.LogWarning(ex, "Couldn't report a music folder watch failure");
			}
		}

		private void Retire(List<FileSystemWatcher> watchers)
		{
			if (watchers == null)
			{
				return;
			}

			// Each watcher is stopped and unhooked before it is disposed, and a failure on one is
			// logged at debug level without stopping the rest.
			foreach (var watcher in watchers)
			{
				try
				{
					watcher.EnableRaisingEvents = false;
					watcher.Created -= OnCreated;
					watcher.Error -= OnError;
					watcher.Dispose();
				}
				catch (Exception ex)
				{
					_logger.LogDebug(ex, "Couldn't stop a music folder watch");
				}
			}
		}

		private static bool TryNormalize(string path, out string normalized)
		{
			try
			{
				// Event paths that GetFullPath rejects make this return false, so OnCreated skips
				// them instead of throwing.
				normalized = Path.GetFullPath(path);
				return true;
			}
			catch (Exception)
			{
				normalized = null;
				return false;
			}
		}

		private sealed class WatchTarget
		{
			public string Root { get; set; }
			public bool Recursive { get; set; }
			public string Extensions { get; set; }
		}
	}
}
