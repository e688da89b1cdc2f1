// Stand-in for the platform's application host: the command line it hands to a component, the
// entry-point and zone markers, and the empty progress indicator.
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using JetBrains.Util;

namespace JetBrains.Application
{
	/// <summary>
	/// The arguments the program was started with and the directory it was started in.
	/// </summary>
	public interface ICommandLine
	{
		[NotNull] FileSystemPath StartupDirectory { get; }

		[NotNull] IList<string> Arguments { get; }
	}

	/// <summary>
	/// The command line of this process.
	/// </summary>
	public sealed class CommandLine : ICommandLine
	{
		public CommandLine([NotNull] IList<string> arguments, [NotNull] FileSystemPath startupDirectory)
		{
			Arguments = arguments;
			StartupDirectory = startupDirectory;
		}

		public FileSystemPath StartupDirectory { get; }

		public IList<string> Arguments { get; }
	}
}

namespace JetBrains.Application.Environment
{
	/// <summary>
	/// Marks the method the host calls as the program's entry, returning its exit code.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method)]
	public sealed class PublicStaticIntMainAttribute : Attribute
	{
	}
}

namespace JetBrains.Application.Progress
{
	/// <summary>
	/// A progress indicator that reports nowhere.
	/// </summary>
	public sealed class NullProgressIndicator
	{
		public static readonly NullProgressIndicator Instance = new NullProgressIndicator();
	}
}

namespace JetBrains.Application.BuildScript.Application.Zones
{
	/// <summary>
	/// Marks a class that declares which zones its assembly requires.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ZoneMarkerAttribute : Attribute
	{
	}

	/// <summary>
	/// Declares that the implementing zone marker requires the zone <typeparamref name="TZone"/>.
	/// </summary>
	public interface IRequire<TZone>
	{
	}
}
