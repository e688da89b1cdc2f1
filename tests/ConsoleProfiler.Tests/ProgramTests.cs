/*
 * End-to-end tests of the console profiler. Most tests call Run, which drives Program.Main as the
 * real start does, inside a fresh temporary directory and with stdout and stderr captured into one
 * string, then check the exit code, the logged lines and the snapshot files left on disk. Run
 * swaps the process-wide console writers and current directory and restores them afterwards. A few
 * tests skip Main and call DoneStrategy, ConsoleProfilerRunner or RunApplication.Main directly, to
 * reach the snapshot naming, the cancel signal and the message-box handler.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using JetBrains.Application;
using JetBrains.Common.Util.Shell;
using JetBrains.DataFlow;
using JetBrains.dotTrace.ConsoleProfiler.Descriptors;
using JetBrains.Interop.WinApi;
using JetBrains.Profiler.Configuration;
using JetBrains.Util;
using Xunit;
using MessageBox = JetBrains.Util.MessageBox;

// The runs share the console, the current directory and the platform's static state.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace JetBrains.dotTrace.ConsoleProfiler.Tests
{
	public sealed class ProgramTests
	{
		/// <summary>
		/// xUnit creates a new instance for each test, so each test starts with an empty directory
		/// of its own; Assert.Single and Assert.Empty on its entries rely on that.
		/// </summary>
		private readonly string myDirectory = Directory.CreateTempSubdirectory().FullName;

		/// <summary>
		/// Runs the program as its start does, in this test's directory, with the console captured.
		/// </summary>
		private (int ExitCode, string Output) Run(params string[] args)
		{
			// The originals are saved first so the finally block can put them back even when Main
			// throws, keeping later tests on the real console and directory.
			var (output, error, directory) = (Console.Out, Console.Error, Directory.GetCurrentDirectory());
			var captured = new StringWriter();
			Console.SetOut(captured);
			// Errors go to the same writer as normal output, so one string holds both and
			// assertions on error messages can search it.
			Console.SetError(captured);
			// Relative snapshot paths such as "run.dtp" resolve here, which is why expectations
			// are built with InDirectory.
			Directory.SetCurrentDirectory(myDirectory);
			try
			{
				// Tuple elements are evaluated left to right, so Main has finished before the
				// captured text is read.
				return (Program.Main(args), captured.ToString());
			}
			finally
			{
				Console.SetOut(output);
				Console.SetError(error);
				Directory.SetCurrentDirectory(directory);
			}
		}

		private string InDirectory(string name) => Path.Combine(myDirectory, name);

		[Fact]
		public void StartsProgram_SavesSnapshot_PassesExitCodeThrough_AndRefusesExistingFile()
		{
			// The shell exits with 3 and /transparent_exit_code passes that through. The option
			// names are mixed-case here and lower-case in the next run, so both spellings are
			// accepted.
			var (exitCode, output) = Run("/APP=/bin/sh", "/args=-c \"exit 3\"", "/Profiling_Type=tracing", "/transparent_exit_code", "run.dtp");
			Assert.Equal(3, exitCode);
			Assert.Contains("Snapshot saved: " + InDirectory("run.dtp"), output);
			Assert.DoesNotContain("[CustomAction]", output);
			Assert.DoesNotContain(">LOG_DONE>", output);
			var snapshot = File.ReadAllText(InDirectory("run.dtp"));
			Assert.Contains("Executable: /bin/sh", snapshot);
			Assert.Contains("ProfilingType: Tracing", snapshot);

			(exitCode, output) = Run("/app=/bin/sh", "/transparent_exit_code", "run.dtp");
			// Reusing the same snapshot path is refused with -1.
			Assert.Equal(-1, exitCode);
			Assert.Contains($"The file {InDirectory("run.dtp")} already exists", output);
		}

		[Fact]
		public void WithoutTransparentExitCode_ReturnsZero_AndNamesSnapshotInExistingDirectory()
		{
			Directory.CreateDirectory(InDirectory("out"));
			// "out" is an existing directory, so the program picks a file name inside it; without
			// /transparent_exit_code the shell's exit code 3 is not returned.
			Assert.Equal(0, Run("/app=/bin/sh", "/args=-c \"exit 3\"", "out").ExitCode);
			Assert.Equal(".dtp", Path.GetExtension(Assert.Single(Directory.GetFiles(InDirectory("out")))));
		}

		[Theory]
		[InlineData("")]
		[InlineData("  ")]
		public void EmptyOrBlankLocation_NamesSnapshotInCurrentDirectory(string location)
		{
			Assert.Equal(0, Run("/app=/bin/true", location).ExitCode);
			Assert.Equal(".dtp", Path.GetExtension(Assert.Single(Directory.GetFiles(myDirectory))));
		}

		[Theory]
		[InlineData("missing/run.dtp")]
		[InlineData("missing/")]
		public void RefusesMissingDirectory(string location)
		{
			var (exitCode, output) = Run("/app=/bin/true", location);
			Assert.Equal(-1, exitCode);
			// Both the file path and the trailing-slash form report the directory without a slash.
			Assert.Contains($"The directory {InDirectory("missing")}", output);
			Assert.Contains("doesn't exist", output);
			Assert.Empty(Directory.GetFileSystemEntries(myDirectory));
		}

		[Fact]
		public void NumbersLaterSnapshotsOfOneRun()
		{
			// The first path is used as given, and later ones get a counter before the extension:
			// run.dtp, then run-2.dtp.
			var strategy = new DoneStrategy(InDirectory("run.dtp"));
			Assert.Equal(InDirectory("run.dtp"), strategy.GenerateNewSnapshotPath().FullPath);
			Assert.Equal(InDirectory("run-2.dtp"), strategy.GenerateNewSnapshotPath().FullPath);
		}

		[Fact]
		public void FailedSnapshotSave_ExitsWithMinusOne()
		{
			// The profiled shell creates run.dtp itself, so the later save to that path fails.
			var (exitCode, output) = Run("/app=/bin/sh", "/args=-c \"touch run.dtp\"", "/transparent_exit_code", "run.dtp");
			Assert.Equal(-1, exitCode);
			Assert.Contains("Cannot save snapshot to " + InDirectory("run.dtp"), output);
		}

		[Fact]
		public void Help_ShowsOptionsAndRenderedExamples()
		{
			var (exitCode, output) = Run("/?");
			Assert.Equal(0, exitCode);
			Assert.Contains("/transparent_exit_code  return exit code of the profiled app.", output);
			// Each rendered example must end its own line.
			Assert.Contains("/app=MyApp.exe /profiling_type=Tracing snapshot.dtp" + Environment.NewLine, output);
			Assert.Contains("configuration.xml snapshot.dtp /transparent_exit_code" + Environment.NewLine, output);
		}

		[Theory]
		[InlineData("<command-line>: <snapshot-path> is required", "/app=/bin/true")]
		[InlineData("<command-line>: <profiling-target>: the arguments fit both <implicit-start> and <implicit-attach>", "/app=/bin/true", "/pid=5", "out.dtp")]
		[InlineData("<command-line>: /profiling_type: 'fast' is not a valid Sampling|Tracing|LineByLine", "/profiling_type=fast", "/app=/bin/true", "out.dtp")]
		[InlineData("<command-line>: <implicit-start>: /app: '/no/such/file' doesn't exist", "/app=/no/such/file", "out.dtp")]
		[InlineData("Unexpected argument 'extra'", "/app=/bin/true", "out.dtp", "extra")]
		public void WrongCommandLine_LogsEachErrorLine(string errorLine, params string[] args)
		{
			var (exitCode, output) = Run(args);
			Assert.Equal(-1, exitCode);
			// Splitting into lines makes Contains match a whole line, not a substring.
			Assert.Contains(errorLine, output.Split(Environment.NewLine));
			Assert.Empty(Directory.GetFileSystemEntries(myDirectory));
		}

		[Fact]
		public void XmlMode_ProfilesConfiguredProgram_AndRefusesMalformedFile()
		{
			// A first positional argument naming an XML file supplies the profile configuration in
			// place of /app.
			File.WriteAllText(InDirectory("config.xml"), "<ProfileConfiguration><Executable>/bin/sh</Executable><Arguments>-c \"exit 4\"</Arguments></ProfileConfiguration>");
			Assert.Equal(4, Run("config.xml", "/transparent_exit_code", "xml.dtp").ExitCode);
			Assert.Contains("Executable: /bin/sh", File.ReadAllText(InDirectory("xml.dtp")));

			// The truncated XML must fail before any snapshot file is created.
			File.WriteAllText(InDirectory("bad.xml"), "<ProfileConfiguration><Executable>");
			var (exitCode, output) = Run("bad.xml", "bad.dtp");
			Assert.Equal(-1, exitCode);
			Assert.Contains("There is an error in XML document", output);
			Assert.False(File.Exists(InDirectory("bad.dtp")));
		}

		[Fact]
		public void AttachesToRunningProcess_AndLeavesItRunningAfterTimeout()
		{
			using (var shortProcess = Process.Start("/bin/sleep", "1"))
			{
				// Sleep ends on its own after one second, and the run has waited for it by the
				// time it returns.
				Assert.Equal(0, Run($"/pid={shortProcess.Id}", "att.dtp").ExitCode);
				Assert.True(shortProcess.HasExited);
				Assert.Contains($"Pid: {shortProcess.Id}", File.ReadAllText(InDirectory("att.dtp")));
			}
			using (var longProcess = Process.Start("/bin/sleep", "30"))
			{
				// With /timeout on an attached process, the snapshot is written but the process
				// keeps running, so the test kills it.
				Assert.Equal(0, Run($"/pid={longProcess.Id}", "/timeout=1", "long.dtp").ExitCode);
				Assert.True(File.Exists(InDirectory("long.dtp")));
				Assert.False(longProcess.HasExited);
				longProcess.Kill();
			}
		}

		[Fact]
		public void Timeout_EndsStartedProgram_AndTakesSnapshot()
		{
			var watch = Stopwatch.StartNew();
			Assert.Equal(0, Run("/app=/bin/sleep", "/args=30", "/timeout=1", "run.dtp").ExitCode);
			Assert.InRange(watch.Elapsed.TotalSeconds, 1, 15);
			// Substring(5) skips the "Pid: " prefix. GetProcessById throws ArgumentException once
			// no process has that id, which shows the timeout ended the program.
			var pid = int.Parse(File.ReadLines(InDirectory("run.dtp")).Single(line => line.StartsWith("Pid: ")).Substring(5));
			Assert.Throws<ArgumentException>(() => Process.GetProcessById(pid));
		}

		[Fact]
		public void CancelSignal_EndsSession_AndTakesSnapshot()
		{
			var signal = new SimpleSignal("CtrlBreakSignal");
			var strategy = new DoneStrategy(InDirectory("run.dtp"));
			// The signal fires after 500 ms, well before the 30-second sleep would end on its own.
			Task.Delay(500).ContinueWith(_ => signal.Fire(true));
			var watch = Stopwatch.StartNew();
			new ConsoleProfilerRunner().RunProfiler(new ProfileConfiguration {Executable = "/bin/sleep", Arguments = "30"}, strategy, 0, signal);
			Assert.InRange(watch.Elapsed.TotalSeconds, 0.5, 15);
			// Exactly one snapshot is taken, at the strategy's first path.
			Assert.Equal(InDirectory("run.dtp"), Assert.Single(strategy.TakenSnapshots).FullPath);
			Assert.True(File.Exists(InDirectory("run.dtp")));
		}

		[Fact]
		public void DebugLogging_ShowsDebugMessages_AndReportsCoreLog()
		{
			var (exitCode, output) = Run("/debug_loging", "/app=/bin/true", "dbg.dtp");
			Assert.Equal(0, exitCode);
			Assert.Contains("[CustomAction] OnSnapshotDone indexFile=", output);
			// A line like ">LOG_DONE>core>/tmp/x.log" splits on '>' into "", "LOG_DONE", "core"
			// and "/tmp/x.log", so index 3 is the log path.
			var log = output.Split(Environment.NewLine).Single(line => line.StartsWith(">LOG_DONE>core>")).Split('>')[3];
			Assert.Contains("Started /bin/true", File.ReadAllText(log));
		}

		[Fact]
		public void DialogsAreAnsweredByRegisteredHandler()
		{
			// Constructing the logger also makes it the one Logger writes through.
			var consoleLogger = new ConsoleHelpers.CompactConsoleLogger();
			Lifetimes.Using(lifetime =>
			{
				// Running with "/?" registers one message-box handler for the lifetime.
				RunApplication.Main(lifetime, consoleLogger, new CommandLine(new[] {"/?"}, FileSystemUtil.GetCurrentDirectory()), new ConfigurationBuilder(), new ConsoleProfilerRunner(), new ConsoleHelpers.ConsoleApplicationExitCode(), consoleLogger);
				var handler = Assert.Single(MessageBox.MessageBoxHandlers);
				Assert.Equal(DialogBoxCommandId.IDOK, handler(IntPtr.Zero, "", "", MessageBoxFlags.MB_OK));
				Assert.Equal(DialogBoxCommandId.IDOK, handler(IntPtr.Zero, "", "", MessageBoxFlags.MB_OKCANCEL));
				foreach (var flags in new[] {MessageBoxFlags.MB_ABORTRETRYIGNORE, MessageBoxFlags.MB_YESNOCANCEL, MessageBoxFlags.MB_YESNO, MessageBoxFlags.MB_RETRYCANCEL, MessageBoxFlags.MB_CANCELTRYCONTINUE})
					Assert.Null(handler(IntPtr.Zero, "", "", flags));
				return 0;
			});
			// Once the lifetime ends, the handler is removed again.
			Assert.Empty(MessageBox.MessageBoxHandlers);
		}
	}
}
