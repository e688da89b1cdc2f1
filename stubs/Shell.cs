// Stand-in for the platform's console-application helpers: the exit-code holder, the console
// logger and the help-example attribute.
using System;
using JetBrains.Annotations;
using JetBrains.Util;
using JetBrains.Util.Logging;

namespace JetBrains.Common.Util.Shell
{
	public static class ConsoleHelpers
	{
		/// <summary>
		/// Holds the exit code the console application returns.
		/// </summary>
		public sealed class ConsoleApplicationExitCode
		{
			public int ExitCode { get; set; }
		}

		/// <summary>
		/// Writes messages to the console, debug messages only when <see cref="Debug"/> is on. The
		/// newest one is the logger that <see cref="Logger"/> writes through.
		/// </summary>
		public sealed class CompactConsoleLogger : ILogger
		{
			public CompactConsoleLogger()
			{
				Logger.ConsoleLogger = this;
			}

			public bool Debug { get; set; }

			public void Info(string format, params object[] args)
			{
				Console.Out.WriteLine(args.Length == 0 ? format : string.Format(format, args));
			}

			public void Error(string text)
			{
				Console.Error.WriteLine(text);
			}

			internal void WriteDebug([NotNull] string text)
			{
				if (Debug) Console.Out.WriteLine(text);
			}
		}
	}
}

namespace JetBrains.Common.Util.Shell.CommanLineParser
{
	/// <summary>
	/// A titled example command line for a class's help.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class ExampleHelpInfoAttribute : Attribute
	{
		public ExampleHelpInfoAttribute([NotNull] string title, [NotNull] string example)
		{
			Title = title;
			Example = example;
		}

		public string Title { get; }

		public string Example { get; }
	}
}
