/*
 * Watches one file with a FileSystemWatcher on its directory, filtered to its file name and, by
 * default, to last-write changes, and re-raises each change with this wrapper as sender.
 */
using PelriVel.Box;
using System;
using System.IO;
using System.IO.Abstractions;

#nullable enable
namespace Box
{
	public sealed class WindowsFileWatcher : IFileWatcher, IDisposable
	{
		private readonly FileSystemWatcher _fileWatcher;

		public string FilePath { get; }
		public event FileSystemEventHandler? Changed;

		public WindowsFileWatcher(string filePath, NotifyFilters notifyFilter = NotifyFilters.LastWrite)
		{
			FilePath = filePath;
			string? directory = Path.GetDirectoryName(FilePath);

			// A bare file name has no directory part, so the current directory is watched.
			if (string.IsNullOrEmpty(directory))
				directory = ".";

			_fileWatcher = new FileSystemWatcher(directory)
			{
				Filter = Path.GetFileName(FilePath),
				EnableRaisingEvents = true,
				NotifyFilter = notifyFilter,
				IncludeSubdirectories = false,
			};

			_fileWatcher.Changed += OnFileChanged;
		}

		private void OnFileChanged(object sender, FileSystemEventArgs e)
		{
			Changed?.Invoke(this, e);
		}

		public void Dispose() => _fileWatcher.Dispose();
	}
}
