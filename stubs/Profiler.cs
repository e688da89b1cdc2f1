// Stand-in for the profiler's shared types: the profiling configuration (also the XML
// configuration file's format), the core options, the session events, the snapshot store and the
// path helper.
using System;
using System.IO;
using JetBrains.Annotations;
using JetBrains.Application.Progress;
using JetBrains.Profiler.Windows.Options;
using JetBrains.Util;

namespace JetBrains.Profiler
{
	/// <summary>
	/// Identifies one snapshot.
	/// </summary>
	public sealed class SnapshotIdentity
	{
		private readonly Guid myId = Guid.NewGuid();

		[NotNull]
		public string ToLog()
		{
			return " snapshotId='" + myId + "'";
		}
	}
}

namespace JetBrains.Profiler.Configuration
{
	public enum ProfilingType
	{
		Sampling,
		Tracing,
		LineByLine,
	}

	/// <summary>
	/// What to profile and how: a program to start, or the pid of a process to attach to.
	/// </summary>
	public sealed class ProfileConfiguration
	{
		public string Executable { get; set; }

		public string Arguments { get; set; }

		public string WorkingDirectory { get; set; }

		public string ProfileProcessesMask { get; set; }

		public int? Pid { get; set; }

		public ProfilingType ProfilingType { get; set; }

		public bool UseApi { get; set; }

		public CoreOptions CoreOptions { get; set; }
	}
}

namespace JetBrains.Profiler.Windows.Options
{
	public enum CoreLogMask
	{
		None,
	}

	/// <summary>
	/// Options of the profiler core; a log mask makes the core write its log.
	/// </summary>
	public sealed class CoreOptions
	{
		public CoreLogMask? CoreLogMask { get; set; }
	}
}

namespace JetBrains.Profiler.Profile
{
	public sealed class SnapshotDoneEventArgs : EventArgs
	{
		public SnapshotDoneEventArgs([NotNull] FileSystemPath indexFile, [NotNull] SnapshotIdentity snapshotIdentity)
		{
			IndexFile = indexFile;
			SnapshotIdentity = snapshotIdentity;
		}

		[NotNull] public FileSystemPath IndexFile { get; }

		[NotNull] public SnapshotIdentity SnapshotIdentity { get; }
	}

	public sealed class LogDoneEventArgs : EventArgs
	{
		public LogDoneEventArgs([NotNull] string logSource, [NotNull] FileSystemPath logFile)
		{
			LogSource = logSource;
			LogFile = logFile;
		}

		[NotNull] public string LogSource { get; }

		[NotNull] public FileSystemPath LogFile { get; }
	}
}

namespace JetBrains.Profiler.Snapshot.Storage
{
	public static class SnapshotUtil
	{
		public static void Move([NotNull] NullProgressIndicator progress, [NotNull] FileSystemPath from, [NotNull] FileSystemPath to)
		{
			File.Move(from.FullPath, to.FullPath);
		}
	}
}

namespace JetBrains.Profiler.Util
{
	public static class FileSystemPathHelper
	{
		/// <summary>
		/// The path against the current directory.
		/// </summary>
		[NotNull]
		public static FileSystemPath BuildAbsolutePath([NotNull] string path)
		{
			return FileSystemPath.Parse(Path.GetFullPath(Path.Combine(Directory.GetCurrentDirectory(), path)));
		}

		/// <summary>
		/// As <see cref="BuildAbsolutePath"/>, or null where the text is no valid path.
		/// </summary>
		[CanBeNull]
		public static FileSystemPath BuildAbsolutePathFromCommandLine([CanBeNull] string path)
		{
			try
			{
				return BuildAbsolutePath(path);
			}
			catch (ArgumentException)
			{
				return null;
			}
		}
	}
}
