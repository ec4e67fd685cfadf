/*
 * Watches one file by polling its text in a background loop started by the constructor, raising
 * Changed whenever the text differs from the last read. After a change, it polls at the hot
 * interval until the hot mode timeout has passed since that change, then returns to the cold
 * interval. Dispose clears the working flag, so the loop ends after its current delay.
 */
using PelriVel;
using PelriVel.Box;
using System;
using System.IO;
using System.IO.Abstractions;
using System.Threading.Tasks;

#nullable enable
namespace Box
{
	public sealed class LinuxFileWatcher : IFileWatcher, IDisposable
	{
		private bool _isWorking;
		private readonly LinuxFileWatcherConfig _config;
		private readonly string _directory;
		private readonly string _fileName;

		public IFileSystem FileSystem { get; }
		public string FilePath { get; }
		public event FileSystemEventHandler? Changed;

		public LinuxFileWatcher(IFileSystem fileSystem, string filePath, LinuxFileWatcherConfig config)
		{
			FileSystem = fileSystem;
			FilePath = filePath;
			_config = config;
			_directory = FileSystem.Path.GetDirectoryName(FilePath);
			_fileName = FileSystem.Path.GetFileName(FilePath);
			_isWorking = true;

			Task.Run(UpdateFileState);
		}

		private async Task UpdateFileState()
		{
			bool isHotMode = false;
			string prevFileContent = "";
			// Starting at MinValue makes the elapsed time huge, so polling begins at the cold
			// interval.
			DateTimeOffset hotModeStartTime = DateTimeOffset.MinValue;

			while (_isWorking)
			{
				try
				{
					string fileContent = FileSystem.File.ReadAllText(FilePath);

					if (fileContent != prevFileContent)
					{
						isHotMode = true;
						hotModeStartTime = Utilities.UtcTime;
						prevFileContent = fileContent;
						FireChangedEvent();
					}
				}
				catch (Exception ex)
				{
					// A failed read is logged at debug level and treated as no change, and the
					// loop keeps running.
					Logger.Debug("Update file status error: " + ex.Message);
				}

				// Example: with a 5 second timeout, a change at t=0 keeps hot polling until just
				// after t=5, unless another change restarts the window.
				if (Utilities.UtcTime - hotModeStartTime > _config.HotModeTimeout)
				{
					isHotMode = false;
				}

				TimeSpan sleepTime = isHotMode ? _config.HotUpdateTimeSpan : _config.ColdUpdateTimeSpan;
				await Task.Delay(sleepTime).ConfigureAwait(false);
			}
		}

		private void FireChangedEvent()
		{
			var args = new FileSystemEventArgs(WatcherChangeTypes.Changed, _directory, _fileName);
			Changed?.Invoke(this, args);
		}

		public void Dispose() => _isWorking = false;
	}
}
