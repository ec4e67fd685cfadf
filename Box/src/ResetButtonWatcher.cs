using PelriVel;
using PelriVel.Box;
using System;
using System.IO;
using System.IO.Abstractions;

#nullable enable
namespace Box
{
	/// <summary>
	/// The file holds "0" while the button is pressed; any other content means released.
	/// </summary>
	public sealed class ResetButtonWatcher : IResetButtonWatcher, IDisposable
	{
		private readonly IFileWatcher _fileWatcher;
		private bool _isButtonPressed;
		private DateTimeOffset? _lastPressTime;

		public string Filename => _fileWatcher.FilePath;
		public IFileSystem FileSystem { get; }
		public event EventHandler<TimeSpan>? ButtonReleasedEvent;

		public ResetButtonWatcher(IFileSystem fileSystem, IFileWatcher fileWatcher)
		{
			FileSystem = fileSystem;
			_fileWatcher = fileWatcher;
			_fileWatcher.Changed += OnFileChanged;
		}

		private void OnFileChanged(object sender, FileSystemEventArgs e)
		{
			try
			{
				var content = FileSystem.File.ReadAllText(Filename).Trim();
				_isButtonPressed = content == "0";

				if (_isButtonPressed)
				{
					// The button is pressed.
					_lastPressTime = Utilities.UtcTime;
				}
				else
				{
					// The button is released.
					if (_lastPressTime == null)
					{
						// Do nothing. We didn't see it being pressed.
						return;
					}

					// _lastPressTime is cleared so a repeated release is ignored
					// until a new press is seen.
					TimeSpan delta = Utilities.UtcTime - _lastPressTime.Value;
					_lastPressTime = null;
					ButtonReleasedEvent?.Invoke(this, delta);
				}
			}
			catch (IOException)
			{
			}
		}

		public void Dispose() => _fileWatcher.Dispose();
	}
}
