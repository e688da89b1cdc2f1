/*
 * Callbacks for finished snapshots and logs, plus the record of snapshots saved so far.
 */
using System.Collections.Generic;
using JetBrains.Profiler.Profile;
using JetBrains.Util;

namespace JetBrains.dotTrace.ConsoleProfiler
{
	public interface IDoneStrategy
	{
		int TakenSnapshotsCount { get; }

		IEnumerable<FileSystemPath> TakenSnapshots { get; }

		void OnSnapshotDone(SnapshotDoneEventArgs args);

		void OnLogDone(LogDoneEventArgs args);
	}
}
