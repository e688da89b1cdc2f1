namespace JetBrains.dotTrace.ConsoleProfiler
{
	public sealed partial class DotTraceConsoleRunnerOptions
	{
		/// <summary>
		/// A command-line style: the old slash style or the new keyed one.
		/// </summary>
		public interface IStyle
		{
		}

		/// <summary>
		/// A source of the profiling configuration: the command line or an XML file.
		/// </summary>
		public interface IMode
		{
		}

		/// <summary>
		/// A profiling target of the old style: a program to start or a process to attach to.
		/// </summary>
		public interface IImplicitCommand
		{
		}

		/// <summary>
		/// A sub-command of the new style: start or attach.
		/// </summary>
		public interface ICommand
		{
		}
	}
}
