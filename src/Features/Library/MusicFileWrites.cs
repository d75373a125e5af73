/*
 * Runs in-place writes while counting those in flight under _gate, so CloseAndWait can refuse new
 * ones and block until none are left or the timeout passes.
 */
using System;
using System.Diagnostics;
using System.Threading;

namespace LorsaLio.LocalSound.Features.Library
{
	/// <summary>
	/// Writes to music files in place. Shutdown waits for running writes to finish.
	/// </summary>
	public sealed class MusicFileWrites
	{
		public static MusicFileWrites Shared { get; } = new MusicFileWrites();

		public void Run(Action write)
		{
			if (write == null)
			{
				throw new ArgumentNullException(nameof(write));
			}

			lock (_gate)
			{
				if (_closed)
				{
					throw new OperationCanceledException("LocalSound is closing.");
				}

				_running++;
			}

			try
			{
				write();
			}
			finally
			{
				lock (_gate)
				{
					_running--;
					Monitor.PulseAll(_gate);
				}
			}
		}

		public bool CloseAndWait(TimeSpan timeout)
		{
			var clock = Stopwatch.StartNew();
			lock (_gate)
			{
				_closed = true;
				while (_running > 0)
				{
					// Time left is recomputed after each wake, so pulses from finishing writes
					// never stretch the wait past the timeout; closing holds even when this
					// returns false.
					TimeSpan left = timeout - clock.Elapsed;
					if (left <= TimeSpan.Zero)
					{
						return false;
					}

					Monitor.Wait(_gate, left);
				}

				return true;
			}
		}

		private readonly object _gate = new object();
		private int _running;
		private bool _closed;
	}
}
