/*
 * Runs RunApplication.Main inside one lifetime with the console logger, an exit-code holder, the
 * command line (arguments plus current directory), the configuration builder and the profiler
 * runner.
 */
using JetBrains.Application;
using JetBrains.Common.Util.Shell;
using JetBrains.DataFlow;
using JetBrains.dotTrace.ConsoleProfiler.Descriptors;
using JetBrains.Util;

namespace JetBrains.dotTrace.ConsoleProfiler
{
	/// <summary>
	/// Starts the console profiler with the platform's components.
	/// </summary>
	public static class Program
	{
		public static int Main(string[] args)
		{
			var consoleLogger = new ConsoleHelpers.CompactConsoleLogger();
			var exitCode = new ConsoleHelpers.ConsoleApplicationExitCode();
			Lifetimes.Using(lifetime =>
			{
				RunApplication.Main(lifetime, consoleLogger, new CommandLine(args, FileSystemUtil.GetCurrentDirectory()), new ConfigurationBuilder(), new ConsoleProfilerRunner(), exitCode, consoleLogger);
				return exitCode;
			});
			// This is read after the lifetime has ended, so its termination actions have already
			// run.
			return exitCode.ExitCode;
		}
	}
}
