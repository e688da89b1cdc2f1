namespace JetBrains.dotTrace.ConsoleProfiler.Descriptors
{
	/// <summary>
	/// The zone of the console profiler's environment.
	/// </summary>
	public interface IConsoleProfilerEnvZone
	{
	}
}
