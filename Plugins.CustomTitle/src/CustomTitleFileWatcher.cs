/*
 * Watches one file path and raises Changed when that file is changed, created, deleted or renamed,
 * or when its folder is renamed away from or back to its expected name while the file sits inside.
 * Start builds two FileSystemWatchers rooted one level above the file's folder, with
 * subdirectories included: one filtered by file name for content events, one unfiltered for
 * renames. Stop detaches and disposes both, and Start and Dispose call it; syncRoot serializes
 * these with the content handler.
 */
using Oblatix.CyveTor.Shared.Logging;
using System;
using System.IO;

namespace Plugins.CustomTitle
{
	public class CustomTitleFileWatcher : IDisposable
	{
		private readonly object syncRoot = new object();

		private FileSystemWatcher fileWatcher;

		private FileSystemWatcher directoryWatcher;

		private readonly string path;

		private readonly string fileName;

		private readonly string directory;

		private readonly string parentDirectory;

		public event EventHandler Changed = delegate { };

		public CustomTitleFileWatcher(string path)
		{
			this.path = path;
			this.directory = Path.GetDirectoryName(path);
			this.fileName = Path.GetFileName(path);
			// For C:\a\b\title.txt, directory is C:\a\b and parentDirectory is C:\a, so a rename
			// of folder b itself is visible to the watchers.
			this.parentDirectory = Path.GetDirectoryName(this.directory);
		}

		public void Start()
		{
			lock (this.syncRoot)
			{
				try
				{
					// Stopping first means a repeated Start replaces the old watchers instead of
					// leaving them raising events.
					this.Stop();
					this.fileWatcher = new FileSystemWatcher(this.parentDirectory, this.fileName);
					// Subdirectories are needed because the watcher sits above the file's folder;
					// same-named files in sibling folders also match the filter and are dropped in
					// OnFileChanged by full path.
					this.fileWatcher.IncludeSubdirectories = true;
					this.fileWatcher.Changed += this.OnFileChanged;
					this.fileWatcher.Created += this.OnFileChanged;
					this.fileWatcher.Deleted += this.OnFileChanged;
					this.fileWatcher.Renamed += this.OnRenamed;
					this.fileWatcher.EnableRaisingEvents = true;
					this.directoryWatcher = new FileSystemWatcher(this.parentDirectory);
					this.directoryWatcher.IncludeSubdirectories = true;
					this.directoryWatcher.Renamed += this.OnRenamed;
					this.directoryWatcher.EnableRaisingEvents = true;
				}
				catch (Exception e)
				{
					Logger.Log(e);
				}
			}
		}

		public void Stop()
		{
			lock (this.syncRoot)
			{
				if (this.fileWatcher != null)
				{
					this.fileWatcher.EnableRaisingEvents = false;
					this.fileWatcher.Changed -= this.OnFileChanged;
					this.fileWatcher.Created -= this.OnFileChanged;
					this.fileWatcher.Deleted -= this.OnFileChanged;
					this.fileWatcher.Renamed -= this.OnRenamed;
					this.fileWatcher.Dispose();
					this.fileWatcher = null;
				}
				if (this.directoryWatcher != null)
				{
					this.directoryWatcher.EnableRaisingEvents = false;
					this.directoryWatcher.Renamed -= this.OnRenamed;
					this.directoryWatcher.Dispose();
					this.directoryWatcher = null;
				}
			}
		}

		public void Dispose()
		{
			this.Stop();
		}

		private void OnFileChanged(object sender, FileSystemEventArgs e)
		{
			lock (this.syncRoot)
			{
				// The null check drops events that arrive after Stop has cleared the watcher.
				if (this.fileWatcher != null && e.FullPath.Equals(this.path, StringComparison.OrdinalIgnoreCase))
				{
					this.OnChanged();
				}
			}
		}

		private void OnRenamed(object sender, RenamedEventArgs e)
		{
			// A folder rename counts only if the file exists under the folder's new name when the
			// event is handled.
			bool directoryRenamedAway = e.OldFullPath.Equals(this.directory, StringComparison.OrdinalIgnoreCase)
				&& File.Exists(Path.Combine(e.FullPath, this.fileName));
			bool directoryRenamedBack = e.FullPath.Equals(this.directory, StringComparison.OrdinalIgnoreCase)
				&& File.Exists(Path.Combine(e.FullPath, this.fileName));
			// A rename of the file itself counts when its old or new path is the watched path, so
			// renaming another file onto that path counts too.
			if (directoryRenamedAway || directoryRenamedBack || e.OldFullPath.Equals(this.path, StringComparison.OrdinalIgnoreCase)
				|| e.FullPath.Equals(this.path, StringComparison.OrdinalIgnoreCase))
			{
				this.OnChanged();
			}
		}

		private void OnChanged()
		{
			// The empty delegate set on Changed keeps this call non-null with no subscribers;
			// handlers run on the watcher's event thread.
			this.Changed(this, EventArgs.Empty);
		}
	}
}
