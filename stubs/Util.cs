// Stand-in for the platform's utility library: file-system paths, logging and message-box handlers.
using System;
using System.IO;
using JetBrains.Annotations;
using JetBrains.Common.Util.Shell;
using JetBrains.DataFlow;
using JetBrains.Interop.WinApi;

namespace JetBrains.Util
{
	/// <summary>
	/// A file-system path, kept as the text it was parsed from.
	/// </summary>
	public sealed class FileSystemPath
	{
		[NotNull] private readonly string myPath;

		private FileSystemPath([NotNull] string path)
		{
			myPath = path;
		}

		[NotNull]
		public static FileSystemPath Parse([NotNull] string path)
		{
			return new FileSystemPath(path);
		}

		[NotNull] public string FullPath => myPath;

		[NotNull] public FileSystemPath Directory => Parse(Path.GetDirectoryName(myPath) ?? "");

		[NotNull] public string Name => Path.GetFileName(myPath);

		[NotNull] public string NameWithoutExtension => Path.GetFileNameWithoutExtension(myPath);

		[NotNull] public string ExtensionNoDot => Path.GetExtension(myPath).TrimStart('.');

		public bool ExistsFile => File.Exists(myPath);

		public bool ExistsDirectory => System.IO.Directory.Exists(myPath);

		[NotNull]
		public FileSystemPath Combine([NotNull] string name)
		{
			return Parse(Path.Combine(myPath, name));
		}

		[NotNull]
		public string QuoteIfNeeded()
		{
			return myPath.Contains(' ') ? "\"" + myPath + "\"" : myPath;
		}

		public override string ToString()
		{
			return myPath;
		}
	}

	public static class FileSystemUtil
	{
		[NotNull]
		public static FileSystemPath GetCurrentDirectory()
		{
			return FileSystemPath.Parse(System.IO.Directory.GetCurrentDirectory());
		}
	}

	public static class FileSystemDefinition
	{
		/// <summary>
		/// Creates a new empty file with a random name in <paramref name="directory"/>; it is deleted
		/// when the lifetime ends.
		/// </summary>
		[NotNull]
		public static FileSystemPath CreateTemporaryFile([NotNull] Lifetime lifetime, [NotNull] FileSystemPath directory, [NotNull] string extension)
		{
			var file = directory.Combine(Path.GetRandomFileName() + extension);
			new FileStream(file.FullPath, FileMode.CreateNew).Dispose();
			lifetime.AddAction(() => File.Delete(file.FullPath));
			return file;
		}
	}

	public interface ILogger
	{
		void Info([NotNull] string format, params object[] args);

		void Error([NotNull] string text);
	}

	public enum LoggingLevel
	{
		INFO,
	}

	public static class UtilExtensions
	{
		public static bool IsNullOrEmpty([CanBeNull] this FileSystemPath path)
		{
			return path == null || path.FullPath.Length == 0;
		}

		[NotNull]
		public static string[] SplitByNewLine([NotNull] this string text)
		{
			return text.Split(new[] {"\r\n", "\n", "\r"}, StringSplitOptions.None);
		}

		/// <summary>
		/// Runs <paramref name="action"/>; an exception that escapes it is logged as an error, with
		/// the messages of its inner exceptions, and not rethrown.
		/// </summary>
		public static void CatchAsOuterDataError([NotNull] this ILogger logger, [NotNull] Action action)
		{
			try
			{
				action();
			}
			catch (Exception e)
			{
				for (var error = e; error != null; error = error.InnerException)
					logger.Error(error.Message);
			}
		}
	}

	public static class MessageBox
	{
		/// <summary>
		/// Answers a message box in place of the user; null leaves it unanswered.
		/// </summary>
		public delegate DialogBoxCommandId? Handler(IntPtr owner, [NotNull] string message, [NotNull] string caption, MessageBoxFlags flags);

		[NotNull] public static readonly LifetimedList<Handler> MessageBoxHandlers = new LifetimedList<Handler>();
	}
}

namespace JetBrains.Util.Logging
{
	public static class Logger
	{
		/// <summary>
		/// The newest console logger; all loggers write through it.
		/// </summary>
		[CanBeNull] internal static ConsoleHelpers.CompactConsoleLogger ConsoleLogger;

		[NotNull]
		public static ILogger GetLogger<T>()
		{
			return ConsoleLogger ?? new ConsoleHelpers.CompactConsoleLogger();
		}

		/// <summary>
		/// Writes a debug message.
		/// </summary>
		public static void LogMessage([NotNull] string format, params object[] args)
		{
			ConsoleLogger?.WriteDebug(string.Format(format, args));
		}
	}
}
