/*
 * Declares the console profiler's command-line options as a tree of attributed classes. The root
 * holds one style: either Wave08Style, which uses start or attach subcommands, or Wave07Style,
 * which picks a configuration source. That source is either command-line arguments naming an app
 * to start or a process to attach to, or an XML file plus a snapshot path. Each class has an empty
 * constructor that leaves every field at its default, and a constructor that sets the fields
 * directly. The GetExamples methods use those constructors to build usage examples paired with
 * descriptions.
 */
#nullable enable
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using JetBrains.Util;
using JetBrains.Util.CommandLineMapper;
using JetBrains.Util.CommandLineMapper.Attributes;

namespace JetBrains.dotTrace.ConsoleProfiler;

[SupportsHelpKeys]
public sealed partial class DotTraceConsoleRunnerOptions
{
    /// <summary>
    /// Typed as the interface so it can hold either style; the group lists both concrete types and
    /// is required, so a set of options must select one. It is nullable because the parameterless
    /// constructor leaves it null.
    /// </summary>
    [ImplicitGroup("<options-style>", typeof(Wave08Style), typeof(Wave07Style), IsRequired = true)]
    public readonly IStyle? Style;

    public DotTraceConsoleRunnerOptions()
    {
    }

    /// <summary>
    /// Older style whose help text marks it for removal; ProfileOptions wraps instances of it for
    /// callers that read the old option names.
    /// </summary>
    [ImplicitGroupDefinition("<old-options-style>", HelpText = "Old (backward compatible) command line style. Expect it to be removed in future.")]
    [SupportsHelpKeys]
    public sealed class Wave07Style : IStyle
    {
        /// <summary>
        /// Holds a CommandLineMode or an XmlMode; ProfileOptions tells them apart with type tests
        /// and returns null for the one not held.
        /// </summary>
        [ImplicitGroup("<config-source>", typeof(CommandLineMode), typeof(XmlMode), IsRequired = true, HelpText = "Profiling configuration source: either XML file or command-line arguments. See details below.")]
        public readonly IMode Mode;

        /// <summary>
        /// Plain seconds as an int, unlike the TimeSpan in Wave08Style; 0, the constructor default,
        /// means no timeout according to the help text.
        /// </summary>
        [IntOption("timeout", SymbolicValue = "<timeout-in-sec>", HelpText = "maximal profiling session time in seconds. Once the session ends, the profiler automatically takes a performance snapshot. 0 or no timeout parameter disables finishing session by timeout.")]
        public readonly int TakeSnapshotTimeout;

        [BoolOption("transparent_exit_code", HelpText = "return exit code of the profiled app. If profiling fails, the profiler returns -1.")]
        public readonly bool TransparentExitCodeOption;

        [BoolOption("debug_loging")]
        public readonly bool DebugLoging;

        public Wave07Style()
        {
        }

        /// <summary>
        /// Only mode is required; the other parameters default to no timeout, no pass-through of
        /// the profiled app's exit code and no debug logging.
        /// </summary>
        public Wave07Style([NotNull] IMode mode, int takeSnapshotTimeout = 0, bool transparentExitCode = false, bool debugLoging = false)
        {
            Mode = mode;
            TakeSnapshotTimeout = takeSnapshotTimeout;
            TransparentExitCodeOption = transparentExitCode;
            DebugLoging = debugLoging;
        }

        /// <summary>
        /// Each example pairs an options object built through the constructors with its
        /// description, so constructor defaults decide what the example shows; the second example
        /// leaves profiling type out and relies on the Sampling default.
        /// </summary>
        [UsageExamples]
        public static IEnumerable<UsageExample> GetExamples()
        {
            yield return new UsageExample(
                new Wave07Style(
                    new CommandLineMode(new StartImplicitCommand("MyApp.exe"), "snapshot.dtp", ProfileType.Tracing)
                ),
                "Profile standalone application 'MyApp.exe' using 'Tracing' mode, save snapshot to 'snapshot.dtp' file in current directory.");

            yield return new UsageExample(
                new Wave07Style(
                    new CommandLineMode(new AttachImplicitCommand(1234), "snapshot.dtp")
                ),
                "Profile already running application with PID=1234 using default 'Sampling' mode, save snapshot to 'snapshot.dtp' file in current directory.");

            yield return new UsageExample(
                new Wave07Style(
                    new XmlMode("configuration.xml", "snapshot.dtp"),
                    transparentExitCode: true
                ),
                "Use profiling configuration from XML file, save snapshot to 'snapshot.dtp', return exit code of profiled application.");
        }
    }

    [ImplicitGroupDefinition("<implicit-start>", HelpText = "Profile a standalone application.")]
    public sealed class StartImplicitCommand : IImplicitCommand
    {
        [FileOption("app", MustExist = true, IsRequired = true, HelpText = "path to the profiled executable")]
        public readonly FileSystemPath Application;

        [StringOption("args", SymbolicValue = "<app-arguments>", HelpText = "arguments for the profiled app")]
        public readonly string? Arguments;

        [DirectoryOption("work_dir", MustExist = true, HelpText = "path to the app working directory")]
        public readonly FileSystemPath? WorkingDirectory;

        [StringOption("child_process_filter", SymbolicValue = "<mask>", HelpText = "mask for processes you want to profile (* wildcard is supported). By default, only the first started process is profiled")]
        public readonly string? ProfileProcessesMask;

        public StartImplicitCommand()
        {
        }

        /// <summary>
        /// Only the application path is required; a null working directory stays null instead of
        /// reaching FileSystemPath.Parse, while arguments and mask are kept as the given strings.
        /// </summary>
        public StartImplicitCommand([NotNull] string application, [CanBeNull] string? arguments = null, [CanBeNull] string? workingDirectory = null, [CanBeNull] string? profileProcessesMask = null)
        {
            Application = FileSystemPath.Parse(application);
            Arguments = arguments;
            WorkingDirectory = workingDirectory != null ? FileSystemPath.Parse(workingDirectory) : null;
            ProfileProcessesMask = profileProcessesMask;
        }
    }

    [ImplicitGroupDefinition("<implicit-attach>", HelpText = "Profile an already running process.")]
    public sealed class AttachImplicitCommand : IImplicitCommand
    {
        [IntOption("pid", SymbolicValue = "<pid>", IsRequired = true, HelpText = "ID of the profiled process")]
        public readonly int Pid;

        public AttachImplicitCommand()
        {
        }

        public AttachImplicitCommand(int pid)
        {
            Pid = pid;
        }
    }

    [ImplicitGroupDefinition("<command-line>", HelpText = "Take profiling configuration from command-line arguments.")]
    public sealed class CommandLineMode : IMode
    {
        /// <summary>
        /// Required choice between starting an app and attaching to a process;
        /// ProfileOptions.CommandLineMode exposes each through its own nullable property.
        /// </summary>
        [ImplicitGroup("<profiling-target>", typeof(StartImplicitCommand), typeof(AttachImplicitCommand), IsRequired = true, HelpText = "Application to be profiled: either a standalone app or a running process.")]
        public readonly IImplicitCommand ImplicitCommand;

        /// <summary>
        /// Defaults to Sampling, matching the constructor default; ProfileOptions converts this
        /// enum to its own ProfileType by numeric cast.
        /// </summary>
        [EnumOption("profiling_type", typeof(ProfileType), DefaultValue = ProfileType.Sampling)]
        public readonly ProfileType ProfileTypeOption;

        /// <summary>
        /// Given by position rather than by key: the help examples in ProfileOptions end with the
        /// bare snapshot path, as in '/pid=&lt;pid&gt; /timeout=15 snapshot.dtp'.
        /// </summary>
        [StringOption(0, "<snapshot-path>", IsRequired = true, HelpText = "path to the directory (or file) where performance snapshots must be saved")]
        public readonly string StoreSnapshotLocation;

        [BoolOption("use_api", HelpText = "control profiling session through API")]
        public readonly bool UseApi;

        public CommandLineMode()
        {
        }

        public CommandLineMode([NotNull] IImplicitCommand implicitCommand, [NotNull] string storeSnapshotLocation, ProfileType profileTypeOption = ProfileType.Sampling, bool useApi = false)
        {
            ImplicitCommand = implicitCommand;
            ProfileTypeOption = profileTypeOption;
            StoreSnapshotLocation = storeSnapshotLocation;
            UseApi = useApi;
        }
    }

    [ImplicitGroupDefinition("<config-file>", HelpText = "Take profiling configuration from an XML file (can be created with the Configuration2Xml tool).")]
    public sealed class XmlMode : IMode
    {
        /// <summary>
        /// Positions 0 and 1 make the config file and snapshot path the first and second bare
        /// arguments, as in 'configuration.xml snapshot.dtp'.
        /// </summary>
        [FileOption(0, "<config-path>", MustExist = true, IsRequired = true, HelpText = "path to configuration file")]
        public readonly FileSystemPath ConfigPath;

        [StringOption(1, "<snapshot-path>", IsRequired = true, HelpText = "path to the directory (or file) where performance snapshots must be saved")]
        public readonly string StoreSnapshotLocation;

        public XmlMode()
        {
        }

        public XmlMode([NotNull] string configPath, [NotNull] string storeSnapshotLocation)
        {
            ConfigPath = FileSystemPath.Parse(configPath);
            StoreSnapshotLocation = storeSnapshotLocation;
        }
    }

    /// <summary>
    /// Newer style with hyphenated option names; a command group holding StartCommand or
    /// AttachCommand takes the place of the implicit groups of Wave07Style.
    /// </summary>
    [ImplicitGroupDefinition("<new-options-style>", HelpText = "New command line style unified with other Contoso dotTools.")]
    public sealed class Wave08Style : IStyle
    {
        [EnumOption("log-level", typeof(LoggingLevel), DefaultValue = LoggingLevel.INFO, HelpText = "logging level")]
        public readonly LoggingLevel LogLevel;

        [FileOption("log-file", HelpText = "log file path")]
        public readonly FileSystemPath? LogFile;

        [EnumOption("profiling-type", typeof(ProfileType), DefaultValue = ProfileType.Sampling)]
        public readonly ProfileType ProfilingType;

        [PathOption("save-to", IsRequired = true, HelpText = "path to the directory (or file) where performance snapshots must be saved")]
        public readonly FileSystemPath SaveTo;

        [BoolOption("use-api", HelpText = "control profiling session through API")]
        public readonly bool IsUseApi;

        /// <summary>
        /// Nullable so an absent option differs from any given span; the help text speaks of
        /// seconds, but the field is a TimeSpan, not the int of Wave07Style.
        /// </summary>
        [TimeSpanOption("timeout", HelpText = "maximal profiling session time in seconds; once the session ends, the profiler automatically takes a performance snapshot")]
        public readonly TimeSpan? Timeout;

        [BoolOption("bypass-exit-code", HelpText = "bypass exit code of the profiled application. If profiling fails, the profiler returns -1.")]
        public readonly bool IsBypassExitCode;

        [CommandGroup(typeof(StartCommand), typeof(AttachCommand))]
        public readonly ICommand Command;

        public Wave08Style()
        {
        }

        /// <summary>
        /// Sets LogLevel to INFO to match the option's declared default, since the field would
        /// otherwise keep its default value; LogFile stays null. saveTo is parsed into a
        /// FileSystemPath here, whereas the old style keeps the snapshot location as a string.
        /// </summary>
        public Wave08Style([NotNull] ICommand command, [NotNull] string saveTo, ProfileType profilingType = ProfileType.Sampling, bool isUseApi = false, TimeSpan? timeout = null, bool isBypassExitCode = false)
        {
            ProfilingType = profilingType;
            Command = command;
            SaveTo = FileSystemPath.Parse(saveTo);
            IsUseApi = isUseApi;
            Timeout = timeout;
            IsBypassExitCode = isBypassExitCode;
            LogLevel = LoggingLevel.INFO;
        }

        [UsageExamples]
        public static IEnumerable<UsageExample> GetExamples()
        {
            yield return new UsageExample(
                new Wave08Style(new StartCommand("MyApp.exe"), "snapshot.dtp", ProfileType.Tracing),
                "Profile standalone application 'MyApp.exe' using 'Tracing' mode, save snapshot to 'snapshot.dtp' file in current directory.");

            yield return new UsageExample(
                new Wave08Style(new AttachCommand(1234), "snapshot.dtp"),
                "Profile already running application with PID=1234 using default 'Sampling' mode, save snapshot to 'snapshot.dtp' file in current directory.");
        }
    }

    [CommandDefinition("start", HelpText = "Start standalone application under profiler.")]
    public sealed class StartCommand : ICommand
    {
        /// <summary>
        /// EmptyValue makes the option given without a value mean '*', the default mask named in
        /// the help text; the constructor leaves it null when no mask is passed.
        /// </summary>
        [StringOption("profile-child", SymbolicValue = "<mask>", EmptyValue = "*", HelpText = "profile child processes started by application; use mask (by process name) to specify which one you want to profile; default mask: *")]
        public readonly string? ProfileChildMask;

        [DirectoryOption("work-dir", MustExist = true, HelpText = "path to the app working directory")]
        public readonly FileSystemPath? WorkingDirectory;

        /// <summary>
        /// Executable takes position 1, and NonKeyedTail collects what follows from position 2 as
        /// the app's arguments.
        /// </summary>
        [FileOption(1, "<executable>", MustExist = true, IsRequired = true, HelpText = "path to the profiled executable")]
        public readonly FileSystemPath Executable;

        [NonKeyedTail(2, HelpText = "arguments for the profiled app")]
        public readonly string? Arguments;

        public StartCommand()
        {
        }

        /// <summary>
        /// Parameter order differs from StartImplicitCommand: here the mask comes before the
        /// working directory. A null working directory again stays unparsed.
        /// </summary>
        public StartCommand([NotNull] string executable, [CanBeNull] string? arguments = null, [CanBeNull] string? profileChildMask = null, [CanBeNull] string? workingDirectory = null)
        {
            ProfileChildMask = profileChildMask;
            WorkingDirectory = workingDirectory != null ? FileSystemPath.Parse(workingDirectory) : null;
            Executable = FileSystemPath.Parse(executable);
            Arguments = arguments;
        }
    }

    [CommandDefinition("attach", HelpText = "Attach profiler to running process.")]
    public sealed class AttachCommand : ICommand
    {
        /// <summary>
        /// Required positional pid, unlike the keyed pid option of AttachImplicitCommand.
        /// </summary>
        [IntOption(1, "<pid>", IsRequired = true, HelpText = "ID of the profiled process")]
        public readonly int Pid;

        public AttachCommand()
        {
        }

        public AttachCommand(int pid)
        {
            Pid = pid;
        }
    }

    /// <summary>
    /// ProfileOptions.ProfileType declares the same three members in the same order and is reached
    /// by a numeric cast, so adding or reordering members here needs the same change there; for
    /// example, Tracing is 1 in both.
    /// </summary>
    public enum ProfileType
    {
        Sampling,
        Tracing,
        LineByLine,
    }
}
