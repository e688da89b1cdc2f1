/*
 * Ties this assembly's components to the console profiler environment zone through an IRequire
 * marker.
 */
using JetBrains.Application.BuildScript.Application.Zones;
using JetBrains.dotTrace.ConsoleProfiler.Descriptors;

namespace JetBrains.dotTrace.ConsoleProfiler
{
  [ZoneMarker]
  public class ZoneMarker : IRequire<IConsoleProfilerEnvZone>
  {
  }
}
