// Stand-in for the native profiler core. It collects no performance data: it starts the
// configured program or finds the process to attach to, and when the session ends writes a
// snapshot file that records the session, and a log of its steps when the core options ask for one.
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using JetBrains.Annotations;
using JetBrains.Profiler.Configuration;
using JetBrains.Util;

namespace JetBrains.Profiler.Profile.Bridge
{
	/// <summary>
	/// One profiling session of one process.
	/// </summary>
	public sealed class ProfilerCore
	{
		[NotNull] private readonly ProfileConfiguration myConfiguration;
		[NotNull] private readonly StringBuilder myLog = new StringBuilder();
		private Process myProcess;
		private bool myIsStarted;
		private DateTime myStartTime;

		public ProfilerCore([NotNull] ProfileConfiguration configuration)
		{
			myConfiguration = configuration;
		}

		public event Action<SnapshotDoneEventArgs> SnapshotDone;

		public event Action<LogDoneEventArgs> LogDone;

		/// <summary>
		/// Starts the program or attaches to the process; the task completes when the process exits.
		/// </summary>
		[NotNull]
		public Task Start()
		{
			myStartTime = DateTime.Now;
			if (myConfiguration.Pid.HasValue)
			{
				myProcess = Process.GetProcessById(myConfiguration.Pid.Value);
				Log("Attached to process {0}", myProcess.Id);
			}
			else
			{
				myProcess = Process.Start(new ProcessStartInfo(myConfiguration.Executable, myConfiguration.Arguments ?? "") {WorkingDirectory = myConfiguration.WorkingDirectory ?? "", UseShellExecute = false});
				myIsStarted = true;
				Log("Started {0} as process {1}", myConfiguration.Executable, myProcess.Id);
			}
			return myProcess.WaitForExitAsync();
		}

		/// <summary>
		/// Ends the session: a started process that still runs is ended, an attached one is left
		/// running. Writes the snapshot and returns the exit code where it is known.
		/// </summary>
		public int? Stop()
		{
			int? exitCode = null;
			if (myIsStarted)
			{
				if (!myProcess.HasExited)
				{
					myProcess.Kill(true);
					Log("Ended process {0}", myProcess.Id);
				}
				myProcess.WaitForExit();
				exitCode = myProcess.ExitCode;
			}
			var snapshot = WriteTemporaryFile(".dtp", string.Join(Environment.NewLine,
				"Snapshot of a profiling session (no performance data collected)",
				"Executable: " + myConfiguration.Executable,
				"Arguments: " + myConfiguration.Arguments,
				"Pid: " + myProcess.Id,
				"ProfilingType: " + myConfiguration.ProfilingType,
				"UseApi: " + myConfiguration.UseApi,
				"ProfileProcessesMask: " + myConfiguration.ProfileProcessesMask,
				"Start: " + myStartTime.ToString("O"),
				"End: " + DateTime.Now.ToString("O"),
				"ExitCode: " + exitCode));
			Log("Snapshot written to {0}", snapshot);
			SnapshotDone?.Invoke(new SnapshotDoneEventArgs(snapshot, new SnapshotIdentity()));
			if (myConfiguration.CoreOptions?.CoreLogMask != null)
				LogDone?.Invoke(new LogDoneEventArgs("core", WriteTemporaryFile(".log", myLog.ToString())));
			return exitCode;
		}

		private void Log([NotNull] string format, params object[] args)
		{
			myLog.AppendFormat("{0:O} ", DateTime.Now).AppendFormat(format, args).AppendLine();
		}

		[NotNull]
		private static FileSystemPath WriteTemporaryFile([NotNull] string extension, [NotNull] string text)
		{
			var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + extension);
			File.WriteAllText(path, text);
			return FileSystemPath.Parse(path);
		}
	}
}
