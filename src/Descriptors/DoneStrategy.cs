/*
 * Moves each finished profiler snapshot to a target directory and file name that the constructor
 * resolves once, and records every path it saved to. The constructor uses the argument as is if it
 * names an existing directory; otherwise it splits it into a directory and a file name. A missing
 * directory falls back to the current directory, and a missing name takes the name of a temporary
 * .dtp file created there. OnSnapshotDone asks GenerateNewSnapshotPath for the next path and moves
 * the snapshot there; any failure sets HasErrorsOnSavingSnapshot and is rethrown.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using JetBrains.Application.Progress;
using JetBrains.DataFlow;
using JetBrains.Profiler;
using JetBrains.Profiler.Profile;
using JetBrains.Profiler.Snapshot.Storage;
using JetBrains.Profiler.Util;
using JetBrains.Util;
using JetBrains.Util.Logging;
using JetBrains.Annotations;

namespace JetBrains.dotTrace.ConsoleProfiler.Descriptors
{
	internal class DoneStrategy : IDoneStrategy
  {
  	[NotNull] private const string DirectoryDelimiters = "\\/:";
    [NotNull] private readonly ILogger myLogger;
    /// <summary>
    /// Counts generated paths, not successful saves, so a failed save still uses up a suffix
    /// number; only myTakenSnapshots reflects successful moves.
    /// </summary>
    private int mySnapshotsTaken;
    [NotNull] private readonly FileSystemPath mySaveSnapshotDirPath;
    [NotNull]private readonly string mySaveSnapshotName;
    [NotNull] private readonly IList<FileSystemPath> myTakenSnapshots;

    public DoneStrategy([NotNull] string fileOrDirectoryPath)
    {
      myLogger = Logger.GetLogger<DoneStrategy>();
      myTakenSnapshots = new List<FileSystemPath>();
			var directoryPath = FileSystemPathHelper.BuildAbsolutePathFromCommandLine(fileOrDirectoryPath);
			if (directoryPath != null && directoryPath.ExistsDirectory)
			{
				mySaveSnapshotDirPath = directoryPath;
			}
			else
			{
				ExtractFileName(fileOrDirectoryPath, out mySaveSnapshotDirPath, out mySaveSnapshotName);
			}

    	// An empty input leaves the directory null here, so snapshots go to the current directory.
    	if (mySaveSnapshotDirPath.IsNullOrEmpty())
    		mySaveSnapshotDirPath = FileSystemUtil.GetCurrentDirectory();
    	if (!mySaveSnapshotDirPath.ExistsDirectory) throw new ArgumentException(string.Format("The directory {0} doesn't exist", mySaveSnapshotDirPath.QuoteIfNeeded()));
    	if (mySaveSnapshotName == null)
    		mySaveSnapshotName = Lifetimes.Using(lt => FileSystemDefinition.CreateTemporaryFile(lt, mySaveSnapshotDirPath, ".dtp").Name);
			var existing = mySaveSnapshotDirPath.Combine(mySaveSnapshotName);
			// Only the base name is checked up front; suffixed names are checked per snapshot in
			// OnSnapshotDone.
			if (existing.ExistsFile) throw new ArgumentException(string.Format("The file {0} already exists", existing.QuoteIfNeeded()));
    }

		public void OnSnapshotDone(SnapshotDoneEventArgs args)
    {
			if (args == null) throw new ArgumentNullException("args");
    	
			// The null check above throws outside this block, so null args do not set the error
			// flag; every failure inside does, before rethrowing.
			try
			{
				Logger.LogMessage("[CustomAction] OnSnapshotDone indexFile='{0}'{1}", args.IndexFile, args.SnapshotIdentity.ToLog());
				var snapshotPath = GenerateNewSnapshotPath();
				try
				{
					// Moving onto an existing file is refused rather than overwriting it.
					if (snapshotPath.ExistsFile) throw new System.IO.IOException("File already exists");
					SnapshotUtil.Move(NullProgressIndicator.Instance, args.IndexFile, snapshotPath);
					myTakenSnapshots.Add(snapshotPath);
				}
				catch (Exception e)
				{
					throw new Exception(string.Format("Cannot save snapshot to {0}", snapshotPath.QuoteIfNeeded()), e);
				}
			}
    	catch
    	{
    		HasErrorsOnSavingSnapshot = true;
    		throw;
    	}
    }

  	public bool HasErrorsOnSavingSnapshot { get; private set; }

  	public FileSystemPath GenerateNewSnapshotPath()
    {
    	// The increment is atomic, so concurrent callers get distinct numbers. Example: with base
    	// "run.dtp", the first call returns run.dtp, the second run-2.dtp and the third run-3.dtp.
    	int taken = Interlocked.Increment(ref mySnapshotsTaken);
      var baseSnapshot = mySaveSnapshotDirPath.Combine(mySaveSnapshotName);
      if (taken == 1)
      {
        return baseSnapshot;
      }
      return baseSnapshot.Directory.Combine(baseSnapshot.NameWithoutExtension + "-" + taken + "." + baseSnapshot.ExtensionNoDot);
    }

  	public void OnLogDone(LogDoneEventArgs args)
    {
      // Null args are ignored rather than rejected.
      if(args == null) return;
      myLogger.Info(">LOG_DONE>{0}>{1}>", args.LogSource, args.LogFile.FullPath);
    }

    #region Implementation of IDoneStrategy
    public int TakenSnapshotsCount { get { return myTakenSnapshots.Count; } }
		public IEnumerable<FileSystemPath> TakenSnapshots { get { return myTakenSnapshots; } }
		#endregion

		/// <summary>
		/// Paths ending in a delimiter, ".", or ".." name a directory, so no file name is split
		/// off; fileName then stays null.
		/// </summary>
		private void ExtractFileName([CanBeNull] string sourcePath, [CanBeNull] out FileSystemPath directoryPath, [CanBeNull] out string fileName)
		{
			fileName = null;
			directoryPath = null;
			if (!string.IsNullOrEmpty(sourcePath))
			{
				// A double quote becomes a backslash, so input such as C:\out" ends in a delimiter
				// and is read as a directory.
				sourcePath = sourcePath.Replace('"', '\\').Trim(' ', '\t');
				directoryPath = FileSystemPathHelper.BuildAbsolutePath(sourcePath);
				// The name is split off only if the text does not end in a delimiter, ".", or ".."
				// as its last segment.
				if (!directoryPath.IsNullOrEmpty()
						&& !TestLastNameInPath(sourcePath, DirectoryDelimiters, "")
						&& !TestLastNameInPath(sourcePath, DirectoryDelimiters, ".")
						&& !TestLastNameInPath(sourcePath, DirectoryDelimiters, ".."))
				{
					fileName = directoryPath.Name;
					directoryPath = directoryPath.Directory;
				}
			}
		}

		/// <summary>
		/// Returns true when lastName is the final path segment. Examples: "C:\out\.." with ".." is
		/// true because '\' precedes it. "a.." with ".." is false. With "", the last character must
		/// be a delimiter, so "C:" is true.
		/// </summary>
		private static bool TestLastNameInPath(string sourcePath, string possibleDirectoryDelimiters, string lastName)
		{
			if (sourcePath == lastName)
			{
				return true;
			}
			if (sourcePath.Length <= lastName.Length)
			{
				return false;
			}
			if (lastName.Length > 0 && !sourcePath.EndsWith(lastName))
			{
				return false;
			}
			return possibleDirectoryDelimiters.Contains(sourcePath[sourcePath.Length - lastName.Length - 1]);
		}
	}
}
