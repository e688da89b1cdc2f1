/*
 * Turns either parsed command-line options or an XML file into a ProfileConfiguration. From the
 * command line, the profiling type and API flag are always copied, followed by either the fields
 * for starting a program or the pid to attach to, depending on whether a standalone option is
 * present. From XML, the whole configuration is deserialized in one step.
 */
using System.IO;
using System.Xml.Serialization;
using JetBrains.Annotations;
using JetBrains.Profiler.Configuration;
using JetBrains.Util;

namespace JetBrains.dotTrace.ConsoleProfiler
{
	/// <summary>
	/// Builds the profiling configuration from the command-line options or an XML file.
	/// </summary>
	public sealed class ConfigurationBuilder
	{
		[NotNull]
		public ProfileConfiguration BuildConfigurationFromCommands([NotNull] ProfileOptions.CommandLineMode commandLineMode)
		{
			// The same numeric cast as between the two ProfileType enums.
			var configuration = new ProfileConfiguration {ProfilingType = (ProfilingType) commandLineMode.ProfileTypeOption, UseApi = commandLineMode.UseApi};
			var standalone = commandLineMode.StandaloneOption;
			// With no standalone option the mode is treated as attach, so AttachOption must then
			// be set.
			if (standalone != null)
			{
				configuration.Executable = standalone.Application.FullPath;
				configuration.Arguments = standalone.Arguments;
				configuration.WorkingDirectory = standalone.WorkingDirectory?.FullPath;
				configuration.ProfileProcessesMask = standalone.ProfileProcessesMask;
			}
			else
			{
				configuration.Pid = commandLineMode.AttachOption.Pid;
			}
			return configuration;
		}

		[NotNull]
		public ProfileConfiguration BuildConfigurationFromXml([NotNull] FileSystemPath configPath)
		{
			using (var stream = File.OpenRead(configPath.FullPath))
			{
				return (ProfileConfiguration) new XmlSerializer(typeof(ProfileConfiguration)).Deserialize(stream);
			}
		}
	}
}
