/*
 * Entry point that parses console arguments, builds a profiling configuration and a DoneStrategy
 * from XML or command-line options, runs the profiler and sets the exit code. Message boxes raised
 * during the run are answered automatically: OK for OK/Cancel and unlisted types, null for retry,
 * abort and yes/no types. Ctrl+C is turned into a signal passed to the runner. The exit code stays
 * -1 unless help is shown or the run ends without a snapshot saving error.
 */
using System;
using JetBrains.Annotations;
using JetBrains.Application.Environment;
using JetBrains.Common.Util.Shell;
using JetBrains.DataFlow;
using JetBrains.Profiler;
using JetBrains.Profiler.Configuration;
using JetBrains.Profiler.Profile;
using JetBrains.Profiler.Profile.Bridge;
using JetBrains.Profiler.Windows.Options;
using JetBrains.Util;
using JetBrains.Util.CommandLineMapper;
using JetBrains.Util.CommandLineMapper.Impl;
using JetBrains.Application;
using JetBrains.Interop.WinApi;
using JetBrains.Util.Logging;
using MessageBox = JetBrains.Util.MessageBox;

namespace JetBrains.dotTrace.ConsoleProfiler.Descriptors
{
	[UsedImplicitly]
	internal sealed class RunApplication
	{
		[PublicStaticIntMain]
		public static void Main([NotNull] Lifetime lifetime, [NotNull] ILogger logger, [NotNull] ICommandLine commandLine, [NotNull] ConfigurationBuilder configurationBuilder, [NotNull] ConsoleProfilerRunner runner, [NotNull] ConsoleHelpers.ConsoleApplicationExitCode exitCodeController, [NotNull] ConsoleHelpers.CompactConsoleLogger consoleLogger)
		{
			if (lifetime == null) throw new ArgumentNullException("lifetime");
			if (logger == null) throw new ArgumentNullException("logger");
			if (commandLine == null) throw new ArgumentNullException("commandLine");
			if (configurationBuilder == null) throw new ArgumentNullException("configurationBuilder");
			if (exitCodeController == null) throw new ArgumentNullException("exitCodeController");
			if (consoleLogger == null) throw new ArgumentNullException("consoleLogger");

			// Stays -1 on every early return or exception. Only the help path and a run with no
			// save errors overwrite it.
			exitCodeController.ExitCode = -1;
			// Registered for the given lifetime.
			MessageBox.MessageBoxHandlers.Add(lifetime, delegate(IntPtr ptr, string msg, string caption, MessageBoxFlags flags)
			{
				switch (flags & MessageBoxFlags.MB_TYPEMASK)
				{
					case MessageBoxFlags.MB_OKCANCEL:
						return DialogBoxCommandId.IDOK;
					case MessageBoxFlags.MB_RETRYCANCEL:
					case MessageBoxFlags.MB_CANCELTRYCONTINUE:
						return null;
					case MessageBoxFlags.MB_ABORTRETRYIGNORE:
						return null;
					case MessageBoxFlags.MB_YESNOCANCEL:
					case MessageBoxFlags.MB_YESNO:
						return null;
					default:
						return DialogBoxCommandId.IDOK;
				}
			});

			logger.CatchAsOuterDataError(delegate
			{
				try
				{
					CommandLineMapper.CLI.StartupDirectory = commandLine.StartupDirectory;
					var mapper = CommandLineMapper.CLI.Mapper.Custom<DotTraceConsoleRunnerOptions.Wave07Style>(
						config => config.WindowsStyleHelp().CaseInsensitive());
					// The help callback throws NoConsoleOutputException to abort mapping; the
					// empty catch below swallows it, leaving exit code 0.
					var options = mapper.Map(new RawCommandLineAdapter(commandLine), help =>
					{
						logger.Info(help);
						exitCodeController.ExitCode = 0;
						throw new NoConsoleOutputException();
					});
					if (options == null) return;
					var parsed = new ProfileOptions(options);
					consoleLogger.Debug = parsed.DebugLoging;
					ProfileConfiguration config = null;
					DoneStrategy doneStrategy = null;
					// If both modes are present, XML mode is chosen.
					if (parsed.XmlModeOption != null)
					{
						config = configurationBuilder.BuildConfigurationFromXml(parsed.XmlModeOption.ConfigPath);
						doneStrategy = new DoneStrategy(parsed.XmlModeOption.StoreSnapshotLocation);
					}
					else if (parsed.CommandLineModeOptions != null)
					{
						config = configurationBuilder.BuildConfigurationFromCommands(parsed.CommandLineModeOptions);
						doneStrategy = new DoneStrategy(parsed.CommandLineModeOptions.StoreSnapshotLocation);
					}
					if (config == null) throw new Exception("Invalid command line");
					// Debug logging sets CoreLogMask to None only where no mask was given, and
					// keeps an existing value.
					if (parsed.DebugLoging)
					{
						if (config.CoreOptions == null)
							config.CoreOptions = new CoreOptions {CoreLogMask = CoreLogMask.None};
						else
						{
							var coreOptions = config.CoreOptions as CoreOptions;
							if (coreOptions != null && !coreOptions.CoreLogMask.HasValue)
								coreOptions.CoreLogMask = CoreLogMask.None;
						}
					}

					var cancelKeySignal = new SimpleSignal("CtrlBreakSignal");
					Console.CancelKeyPress += delegate(object sender, ConsoleCancelEventArgs args)
					{
						// Cancelling the event keeps the process from being terminated; the runner
						// reacts to the signal instead.
						args.Cancel = true;
						cancelKeySignal.Fire(true);
					};

					var exitCode = runner.RunProfiler(config, doneStrategy, parsed.TakeSnapshotTimeout, cancelKeySignal);
					// A failed snapshot move leaves the exit code at -1 even if profiling itself
					// succeeded.
					if (doneStrategy.HasErrorsOnSavingSnapshot) return;
					// With the transparent option, the profiled process's exit code is passed
					// through; otherwise success is 0.
					exitCodeController.ExitCode = parsed.TransparentExitCodeOption ? exitCode : 0;
				}
				catch (CommandLineException err)
				{
					// Each line of a parse error is logged separately.
					foreach (string line in err.Message.SplitByNewLine())
					{
						logger.Error(line);
					}
					exitCodeController.ExitCode = -1;
				}
				catch (NoConsoleOutputException)
				{
				}
			});
		}
	}
}
