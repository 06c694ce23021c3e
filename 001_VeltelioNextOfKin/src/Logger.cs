/*
 * Time-stamps each line and marks it ERROR when asked, then sends it to the debug output. The line
 * is added to a bounded queue guarded by a lock, and listeners are notified after every line.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Veltelio.NextOfKin
{
	/// <summary>
	/// Writes debug lines and keeps the last AppSettings.ConsoleOutputMaxLines of them for the
	/// Console page.
	/// </summary>
	public static class Logger
	{
		private static readonly Queue<string> KeptLines = new Queue<string>();

		public static event EventHandler LinesChanged;

		public static string[] Lines
		{
			get
			{
				lock (KeptLines)
					return KeptLines.ToArray();
			}
		}

		public static void Debug(string message, bool isError)
		{
			var line = DateTime.Now.ToString("HH:mm:ss", CultureInfo.InvariantCulture) + (isError ? " ERROR " : " ") + message;
			System.Diagnostics.Debug.WriteLine(line);

			lock (KeptLines)
			{
				KeptLines.Enqueue(line);
				// The oldest lines are dropped first; the loop restores the bound even when the
				// setting has shrunk.
				while (KeptLines.Count > AppSettings.ConsoleOutputMaxLines)
					KeptLines.Dequeue();
			}

			// The event is raised outside the lock, on the thread that logged.
			LinesChanged?.Invoke(null, EventArgs.Empty);
		}
	}
}
