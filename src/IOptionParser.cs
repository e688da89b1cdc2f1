/*
 * Parsed console arguments, a flag to show help and exit, and error text.
 */
using JetBrains.Util.CommandLineMapper;
using JetBrains.Annotations;

namespace JetBrains.dotTrace.ConsoleProfiler
{
	public interface IOptionParser
	{
		[NotNull] IConsoleApplicationArgs ConsoleArgs { get; }
    bool DisplayHelpAndExit { get; }
    string ErrorText { get; }
	}
}
