using System.Threading;
using System.Threading.Tasks;
using JetBrains.Annotations;
using JetBrains.DataFlow;
using JetBrains.Profiler.Configuration;
using JetBrains.Profiler.Profile.Bridge;
using JetBrains.Util;
using JetBrains.Util.Logging;

namespace JetBrains.dotTrace.ConsoleProfiler
{
	/// <summary>
	/// Runs one profiling session and hands its snapshots and logs to the done strategy.
	/// </summary>
	public sealed class ConsoleProfilerRunner
	{
		[NotNull] private readonly ILogger myLogger = Logger.GetLogger<ConsoleProfilerRunner>();

		/// <summary>
		/// Profiles until the process exits, <paramref name="takeSnapshotTimeout"/> seconds pass (0:
		/// no limit) or the cancel signal fires; returns the process's exit code, 0 where unknown.
		/// </summary>
		public int RunProfiler([NotNull] ProfileConfiguration configuration, [NotNull] IDoneStrategy doneStrategy, int takeSnapshotTimeout, [NotNull] SimpleSignal cancelSignal)
		{
			var core = new ProfilerCore(configuration);
			// A failed save is flagged by the strategy itself; the session goes on.
			core.SnapshotDone += args => myLogger.CatchAsOuterDataError(() => doneStrategy.OnSnapshotDone(args));
			core.LogDone += doneStrategy.OnLogDone;
			var exitCode = Lifetimes.Using(lifetime =>
			{
				var cancelled = new TaskCompletionSource<bool>();
				cancelSignal.Advise(lifetime, value => cancelled.TrySetResult(value));
				var exited = core.Start();
				Task.WaitAny(new[] {exited, cancelled.Task}, takeSnapshotTimeout > 0 ? takeSnapshotTimeout * 1000 : Timeout.Infinite);
				return core.Stop();
			});
			foreach (var snapshot in doneStrategy.TakenSnapshots)
				myLogger.Info("Snapshot saved: {0}", snapshot.FullPath);
			return exitCode ?? 0;
		}
	}
}
