// Stand-in for the platform's command-line mapper: fills option classes from an old-style
// (slash-keyed) command line by their attributes, and renders their help with usage examples.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using JetBrains.Annotations;
using JetBrains.Application;
using JetBrains.Util.CommandLineMapper.Attributes;
using JetBrains.Util.CommandLineMapper.Impl;

namespace JetBrains.Util.CommandLineMapper
{
	public static class CommandLineMapper
	{
		public static class CLI
		{
			/// <summary>
			/// The directory that relative file and directory options are resolved against.
			/// </summary>
			public static FileSystemPath StartupDirectory { get; set; }

			public static class Mapper
			{
				[NotNull]
				public static Mapper<T> Custom<T>([NotNull] Func<MapperConfig, MapperConfig> configure) where T : class
				{
					return new Mapper<T>(configure(new MapperConfig()));
				}
			}
		}
	}

	/// <summary>
	/// A command line that does not fit the options, one problem a line.
	/// </summary>
	public sealed class CommandLineException : Exception
	{
		public CommandLineException([NotNull] string message) : base(message)
		{
		}
	}

	/// <summary>
	/// Ends a run that has nothing more to print.
	/// </summary>
	public sealed class NoConsoleOutputException : Exception
	{
	}

	/// <summary>
	/// An options object shown in the help as a command line, with its description.
	/// </summary>
	public sealed class UsageExample
	{
		public UsageExample([NotNull] object options, [NotNull] string description)
		{
			Options = options;
			Description = description;
		}

		[NotNull] internal object Options { get; }

		[NotNull] internal string Description { get; }
	}

	public interface IConsoleApplicationArgs
	{
	}
}

namespace JetBrains.Util.CommandLineMapper.Impl
{
	public sealed class RawCommandLineAdapter
	{
		public RawCommandLineAdapter([NotNull] ICommandLine commandLine)
		{
			Arguments = commandLine.Arguments;
		}

		[NotNull] internal IList<string> Arguments { get; }
	}

	public sealed class MapperConfig
	{
		internal bool IsWindowsStyleHelp { get; private set; }

		internal StringComparison Comparison { get; private set; } = StringComparison.Ordinal;

		/// <summary>
		/// "/?" and "/help" ask for the help.
		/// </summary>
		[NotNull]
		public MapperConfig WindowsStyleHelp()
		{
			IsWindowsStyleHelp = true;
			return this;
		}

		/// <summary>
		/// Keys and enum values match in any case.
		/// </summary>
		[NotNull]
		public MapperConfig CaseInsensitive()
		{
			Comparison = StringComparison.OrdinalIgnoreCase;
			return this;
		}
	}

	/// <summary>
	/// Maps a command line to <typeparamref name="T"/>: a token "/key" or "/key=value" whose key is
	/// declared in T's options is keyed, every other token is positional.
	/// </summary>
	public sealed class Mapper<T> where T : class
	{
		[NotNull] private readonly MapperConfig myConfig;
		[NotNull] private IList<string> myTokens = new List<string>();
		[NotNull] private readonly Dictionary<int, (string Key, string Value)> myKeyed = new Dictionary<int, (string Key, string Value)>();
		[NotNull] private readonly List<int> myPositional = new List<int>();

		internal Mapper([NotNull] MapperConfig config)
		{
			myConfig = config;
		}

		/// <summary>
		/// The options the command line gives, or null when the help was shown instead.
		/// </summary>
		[CanBeNull]
		public T Map([NotNull] RawCommandLineAdapter commandLine, [NotNull] Action<string> showHelp)
		{
			myTokens = commandLine.Arguments;
			if (myConfig.IsWindowsStyleHelp && typeof(T).IsDefined(typeof(SupportsHelpKeysAttribute), false)
					&& myTokens.Any(token => token == "/?" || string.Equals(token, "/help", myConfig.Comparison)))
			{
				showHelp(HelpText());
				return null;
			}
			var keys = new HashSet<string>(KeysOf(typeof(T)), StringComparer.FromComparison(myConfig.Comparison));
			myKeyed.Clear();
			myPositional.Clear();
			for (var i = 0; i < myTokens.Count; i++)
			{
				var token = myTokens[i];
				var separator = token.IndexOf('=');
				var key = token.StartsWith("/") ? token.Substring(1, (separator < 0 ? token.Length : separator) - 1) : null;
				if (key != null && keys.Contains(key)) myKeyed[i] = (key, separator < 0 ? null : token.Substring(separator + 1));
				else myPositional.Add(i);
			}
			var used = new HashSet<int>();
			var errors = new List<string>();
			var result = (T) MapType(typeof(T), used, errors);
			if (errors.Count == 0)
				errors.AddRange(Enumerable.Range(0, myTokens.Count).Where(i => !used.Contains(i)).Select(i => "Unexpected argument '" + myTokens[i] + "'"));
			if (errors.Count > 0) throw new CommandLineException(string.Join(Environment.NewLine, errors));
			return result;
		}

		[NotNull]
		private object MapType([NotNull] Type type, [NotNull] ISet<int> used, [NotNull] List<string> errors)
		{
			var result = Activator.CreateInstance(type);
			foreach (var field in FieldsOf(type))
			{
				var group = field.GetCustomAttribute<ImplicitGroupAttribute>();
				var option = field.GetCustomAttribute<OptionAttribute>();
				if (group != null) field.SetValue(result, MapGroup(group, used, errors));
				else if (option != null) field.SetValue(result, MapOption(option, field.FieldType, used, errors));
			}
			return result;
		}

		/// <summary>
		/// Every candidate is mapped against all the tokens; exactly one must fit.
		/// </summary>
		[CanBeNull]
		private object MapGroup([NotNull] ImplicitGroupAttribute group, [NotNull] ISet<int> used, [NotNull] List<string> errors)
		{
			var fits = new List<(Type Type, object Value, HashSet<int> Used)>();
			var problems = new List<string>();
			foreach (var candidate in group.Types)
			{
				var candidateUsed = new HashSet<int>();
				var candidateErrors = new List<string>();
				var value = MapType(candidate, candidateUsed, candidateErrors);
				if (candidateErrors.Count == 0) fits.Add((candidate, value, candidateUsed));
				problems.AddRange(candidateErrors.Select(error => NameOf(candidate) + ": " + error));
			}
			if (fits.Count == 1)
			{
				used.UnionWith(fits[0].Used);
				return fits[0].Value;
			}
			if (fits.Count > 1)
				errors.Add(group.Name + ": the arguments fit both " + string.Join(" and ", fits.Select(fit => NameOf(fit.Type))));
			else if (group.IsRequired)
			{
				errors.Add(group.Name + ": the arguments fit none of " + string.Join(", ", group.Types.Select(NameOf)));
				errors.AddRange(problems);
			}
			return null;
		}

		[CanBeNull]
		private object MapOption([NotNull] OptionAttribute option, [NotNull] Type type, [NotNull] ISet<int> used, [NotNull] List<string> errors)
		{
			var index = option.Key != null
				? myKeyed.Where(pair => string.Equals(pair.Value.Key, option.Key, myConfig.Comparison)).Select(pair => pair.Key).DefaultIfEmpty(-1).First()
				: option.Position < myPositional.Count ? myPositional[option.Position] : -1;
			if (index < 0)
			{
				if (option.IsRequired) errors.Add(NameOf(option) + " is required");
				return DefaultOf(option, type);
			}
			used.Add(index);
			var value = option.Key != null ? myKeyed[index].Value : myTokens[index];
			switch (option)
			{
				case BoolOptionAttribute _:
					return true;
				case IntOptionAttribute _ when int.TryParse(value, out var number):
					return number;
				case EnumOptionAttribute enumOption:
					var name = Enum.GetNames(enumOption.EnumType).FirstOrDefault(enumName => string.Equals(enumName, value, myConfig.Comparison));
					if (name != null) return Enum.Parse(enumOption.EnumType, name);
					break;
				case StringOptionAttribute _ when value != null:
					return value;
				case FileSystemOptionAttribute pathOption when value != null:
					var path = FileSystemPath.Parse(Path.GetFullPath(value, CommandLineMapper.CLI.StartupDirectory.FullPath));
					if (!pathOption.MustExist || pathOption.Exists(path)) return path;
					errors.Add(NameOf(option) + ": '" + value + "' doesn't exist");
					return DefaultOf(option, type);
			}
			errors.Add(NameOf(option) + ": '" + value + "' is not a valid " + ValueOf(option));
			return DefaultOf(option, type);
		}

		/// <summary>
		/// A usage line, each option under its group, then the usage examples.
		/// </summary>
		[NotNull]
		private static string HelpText()
		{
			var text = new StringBuilder().AppendLine("Usage: " + AppDomain.CurrentDomain.FriendlyName + " <options>").AppendLine();
			AppendHelp(text, typeof(T), "");
			text.AppendLine().AppendLine("Examples:");
			var examples = typeof(T).GetMethods(BindingFlags.Public | BindingFlags.Static)
				.Where(method => method.IsDefined(typeof(UsageExamplesAttribute), false))
				.SelectMany(method => (IEnumerable<UsageExample>) method.Invoke(null, null));
			foreach (var example in examples)
				text.AppendLine("  " + string.Join(" ", Render(example.Options))).AppendLine("    " + example.Description);
			return text.ToString();
		}

		private static void AppendHelp([NotNull] StringBuilder text, [NotNull] Type type, [NotNull] string indent)
		{
			text.AppendLine(indent + NameOf(type) + ": " + type.GetCustomAttribute<ImplicitGroupDefinitionAttribute>()?.HelpText);
			foreach (var field in FieldsOf(type))
			{
				var group = field.GetCustomAttribute<ImplicitGroupAttribute>();
				var option = field.GetCustomAttribute<OptionAttribute>();
				if (group != null)
				{
					text.AppendLine(indent + "  " + group.Name + ": " + group.HelpText);
					foreach (var candidate in group.Types) AppendHelp(text, candidate, indent + "    ");
				}
				else if (option != null)
					text.AppendLine((indent + "  " + (option is BoolOptionAttribute || option.Key == null ? NameOf(option) : NameOf(option) + "=" + ValueOf(option)) + "  " + option.HelpText).TrimEnd());
			}
		}

		/// <summary>
		/// The options object as a command line, in field order, with only the values that differ
		/// from the option's default.
		/// </summary>
		[NotNull]
		private static IEnumerable<string> Render([NotNull] object options)
		{
			foreach (var field in FieldsOf(options.GetType()))
			{
				var value = field.GetValue(options);
				var option = field.GetCustomAttribute<OptionAttribute>();
				if (field.IsDefined(typeof(ImplicitGroupAttribute), false) && value != null)
					foreach (var part in Render(value)) yield return part;
				else if (option != null && !Equals(value, DefaultOf(option, field.FieldType)))
					yield return option.Key == null ? value.ToString() : option is BoolOptionAttribute ? "/" + option.Key : "/" + option.Key + "=" + value;
			}
		}

		[NotNull]
		private static IEnumerable<string> KeysOf([NotNull] Type type)
		{
			return FieldsOf(type).SelectMany(field => field.GetCustomAttribute<ImplicitGroupAttribute>()?.Types.SelectMany(KeysOf)
				?? new[] {field.GetCustomAttribute<OptionAttribute>()?.Key}.Where(key => key != null));
		}

		[NotNull]
		private static FieldInfo[] FieldsOf([NotNull] Type type)
		{
			return type.GetFields(BindingFlags.Public | BindingFlags.Instance);
		}

		[CanBeNull]
		private static object DefaultOf([NotNull] OptionAttribute option, [NotNull] Type type)
		{
			if (option is EnumOptionAttribute {DefaultValue: { } value}) return value;
			return type.IsValueType ? Activator.CreateInstance(type) : null;
		}

		[NotNull]
		private static string NameOf([NotNull] Type type)
		{
			return type.GetCustomAttribute<ImplicitGroupDefinitionAttribute>()?.Name ?? type.Name;
		}

		[NotNull]
		private static string NameOf([NotNull] OptionAttribute option)
		{
			return option.Key != null ? "/" + option.Key : option.SymbolicValue;
		}

		[NotNull]
		private static string ValueOf([NotNull] OptionAttribute option)
		{
			return option is EnumOptionAttribute enumOption ? string.Join("|", Enum.GetNames(enumOption.EnumType)) : option.SymbolicValue ?? "<value>";
		}
	}
}
