// Stand-in for the platform's command-line mapper attributes. Those that only the new keyed style
// uses (path, time span, tail, command group and command definition) are declared, not interpreted.
using System;
using JetBrains.Annotations;
using JetBrains.Util;

namespace JetBrains.Util.CommandLineMapper.Attributes
{
	/// <summary>
	/// The class answers the help keys with its help text.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class SupportsHelpKeysAttribute : Attribute
	{
	}

	/// <summary>
	/// A static method returning the class's usage examples.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method)]
	public sealed class UsageExamplesAttribute : Attribute
	{
	}

	/// <summary>
	/// A field that takes whichever of the candidate types the arguments fit.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class ImplicitGroupAttribute : Attribute
	{
		public ImplicitGroupAttribute([NotNull] string name, [NotNull] params Type[] types)
		{
			Name = name;
			Types = types;
		}

		[NotNull] public string Name { get; }

		[NotNull] public Type[] Types { get; }

		public bool IsRequired { get; set; }

		public string HelpText { get; set; }
	}

	/// <summary>
	/// Names a candidate type of an implicit group in errors and help.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ImplicitGroupDefinitionAttribute : Attribute
	{
		public ImplicitGroupDefinitionAttribute([NotNull] string name)
		{
			Name = name;
		}

		[NotNull] public string Name { get; }

		public string HelpText { get; set; }
	}

	/// <summary>
	/// An option given by key (/key=value) or by position among the non-keyed arguments.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public abstract class OptionAttribute : Attribute
	{
		protected OptionAttribute([NotNull] string key)
		{
			Key = key;
		}

		protected OptionAttribute(int position, [CanBeNull] string symbolicValue)
		{
			Position = position;
			SymbolicValue = symbolicValue;
		}

		[CanBeNull] public string Key { get; }

		public int Position { get; }

		public string SymbolicValue { get; set; }

		public string HelpText { get; set; }

		public bool IsRequired { get; set; }
	}

	public sealed class BoolOptionAttribute : OptionAttribute
	{
		public BoolOptionAttribute([NotNull] string key) : base(key)
		{
		}
	}

	public sealed class IntOptionAttribute : OptionAttribute
	{
		public IntOptionAttribute([NotNull] string key) : base(key)
		{
		}

		public IntOptionAttribute(int position, [NotNull] string symbolicValue) : base(position, symbolicValue)
		{
		}
	}

	public sealed class StringOptionAttribute : OptionAttribute
	{
		public StringOptionAttribute([NotNull] string key) : base(key)
		{
		}

		public StringOptionAttribute(int position, [NotNull] string symbolicValue) : base(position, symbolicValue)
		{
		}

		public string EmptyValue { get; set; }
	}

	public sealed class EnumOptionAttribute : OptionAttribute
	{
		public EnumOptionAttribute([NotNull] string key, [NotNull] Type enumType) : base(key)
		{
			EnumType = enumType;
		}

		[NotNull] public Type EnumType { get; }

		public object DefaultValue { get; set; }
	}

	/// <summary>
	/// A path resolved against the startup directory.
	/// </summary>
	public abstract class FileSystemOptionAttribute : OptionAttribute
	{
		protected FileSystemOptionAttribute([NotNull] string key) : base(key)
		{
		}

		protected FileSystemOptionAttribute(int position, [NotNull] string symbolicValue) : base(position, symbolicValue)
		{
		}

		public bool MustExist { get; set; }

		internal abstract bool Exists([NotNull] FileSystemPath path);
	}

	public sealed class FileOptionAttribute : FileSystemOptionAttribute
	{
		public FileOptionAttribute([NotNull] string key) : base(key)
		{
		}

		public FileOptionAttribute(int position, [NotNull] string symbolicValue) : base(position, symbolicValue)
		{
		}

		internal override bool Exists(FileSystemPath path)
		{
			return path.ExistsFile;
		}
	}

	public sealed class DirectoryOptionAttribute : FileSystemOptionAttribute
	{
		public DirectoryOptionAttribute([NotNull] string key) : base(key)
		{
		}

		internal override bool Exists(FileSystemPath path)
		{
			return path.ExistsDirectory;
		}
	}

	public sealed class PathOptionAttribute : OptionAttribute
	{
		public PathOptionAttribute([NotNull] string key) : base(key)
		{
		}
	}

	public sealed class TimeSpanOptionAttribute : OptionAttribute
	{
		public TimeSpanOptionAttribute([NotNull] string key) : base(key)
		{
		}
	}

	public sealed class NonKeyedTailAttribute : OptionAttribute
	{
		public NonKeyedTailAttribute(int position) : base(position, null)
		{
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class CommandGroupAttribute : Attribute
	{
		public CommandGroupAttribute([NotNull] params Type[] types)
		{
			Types = types;
		}

		[NotNull] public Type[] Types { get; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class CommandDefinitionAttribute : Attribute
	{
		public CommandDefinitionAttribute([NotNull] string name)
		{
			Name = name;
		}

		[NotNull] public string Name { get; }

		public string HelpText { get; set; }
	}
}
