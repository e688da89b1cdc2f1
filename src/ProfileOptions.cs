/*
 * Presents a Wave07Style options object through read-only wrapper classes. Each property either
 * forwards a field or tests the runtime type of the mode or profiling target and wraps a match in
 * a new nested wrapper, returning null when the type differs. Wrappers keep a reference to the
 * underlying options, and their internal constructors mean these properties create them.
 */
#nullable enable
using System.Linq;
using JetBrains.Annotations;
using JetBrains.Common.Util.Shell.CommanLineParser;
using JetBrains.Util;
using JetBrains.Util.CommandLineMapper;


namespace JetBrains.dotTrace.ConsoleProfiler
{
  /// <summary>
  /// Help examples in the old slash-prefixed syntax; the bare trailing file names are the
  /// positional snapshot and config paths.
  /// </summary>
  [ExampleHelpInfo("Example (profile already running process using sample mode):", "/pid=<pid> /timeout=15 snapshot.dtp")]
  [ExampleHelpInfo("Example (use profiling configuration from XML file):", "configuration.xml snapshot.dtp /transparent_exit_code")]
  [ExampleHelpInfo("Example (profile standalone app):", "/app=<path_to_executable> /profiling_type=tracing snapshot.dtp")]
  public class ProfileOptions
  {
    private readonly DotTraceConsoleRunnerOptions.Wave07Style myStyle;

    public ProfileOptions(DotTraceConsoleRunnerOptions.Wave07Style style)
    {
      myStyle = style;
    }

    [CanBeNull]
    public CommandLineMode CommandLineModeOptions => myStyle.Mode is DotTraceConsoleRunnerOptions.CommandLineMode commandLineMode ? new CommandLineMode(commandLineMode) : null;

    [CanBeNull]
    public XmlMode XmlModeOption => myStyle.Mode is DotTraceConsoleRunnerOptions.XmlMode xmlMode ? new XmlMode(xmlMode) : null;

    public int TakeSnapshotTimeout => myStyle.TakeSnapshotTimeout;

    public bool TransparentExitCodeOption => myStyle.TransparentExitCodeOption;

    public bool DebugLoging => myStyle.DebugLoging;

    /// <summary>
    /// Mirrors the enum in DotTraceConsoleRunnerOptions member for member, since ProfileTypeOption
    /// converts by numeric value, not by name.
    /// </summary>
    public enum ProfileType
    {
      Sampling,
      Tracing,
      LineByLine
    }

    public class CommandLineMode
    {
      private readonly DotTraceConsoleRunnerOptions.CommandLineMode myMode;

      internal CommandLineMode(DotTraceConsoleRunnerOptions.CommandLineMode mode)
      {
        myMode = mode;
      }

      [CanBeNull]
      public Standalone StandaloneOption => myMode.ImplicitCommand is DotTraceConsoleRunnerOptions.StartImplicitCommand startImplicit ? new Standalone(startImplicit) : null;

      [CanBeNull]
      public Attach AttachOption => myMode.ImplicitCommand is DotTraceConsoleRunnerOptions.AttachImplicitCommand attachImplicit ? new Attach(attachImplicit) : null;

      /// <summary>
      /// The cast keeps the underlying number: a parsed Tracing (1) becomes this
      /// ProfileType.Tracing (1) only while both enums keep the same order.
      /// </summary>
      public ProfileType ProfileTypeOption => (ProfileType) myMode.ProfileTypeOption;

      public string StoreSnapshotLocation => myMode.StoreSnapshotLocation;

      public bool UseApi => myMode.UseApi;
    }

    public class XmlMode
    {
      private readonly DotTraceConsoleRunnerOptions.XmlMode myMode;

      internal XmlMode(DotTraceConsoleRunnerOptions.XmlMode mode)
      {
        myMode = mode;
      }

      public FileSystemPath ConfigPath => myMode.ConfigPath;

      public string StoreSnapshotLocation => myMode.StoreSnapshotLocation;
    }

    public class Standalone
    {
      private readonly DotTraceConsoleRunnerOptions.StartImplicitCommand myCommand;

      internal Standalone(DotTraceConsoleRunnerOptions.StartImplicitCommand command)
      {
        myCommand = command;
      }

      public FileSystemPath Application => myCommand.Application;

      /// <summary>
      /// Null when no arguments were given, since the wrapped field is nullable; the same holds for
      /// WorkingDirectory and ProfileProcessesMask.
      /// </summary>
      public string Arguments => myCommand.Arguments;

      public FileSystemPath WorkingDirectory => myCommand.WorkingDirectory;

      public string ProfileProcessesMask => myCommand.ProfileProcessesMask;
    }

    public class Attach
    {
      private readonly DotTraceConsoleRunnerOptions.AttachImplicitCommand myCommand;

      internal Attach(DotTraceConsoleRunnerOptions.AttachImplicitCommand command)
      {
        myCommand = command;
      }

      public int Pid => myCommand.Pid;
    }
  }
}
