/*
 * Keeps the power schedule scheme in a JSON file and in a cached copy. GetScheduleScheme loads the
 * file only while the cache is null. SaveScheduleScheme updates the cache and the file, then
 * raises ScheduleSchemeChanged, which ScheduleHandler listens to.
 */
using System;
using System.Threading.Tasks;
using PelriVel;
using PelriVel.Box;
using PelriVel.PowerManagement;
using Newtonsoft.Json;

namespace Box.PowerManagement
{
	public sealed class ScheduleRepository : IScheduleRepository, IResetable
	{
		private ScheduleScheme _cachedScheduleScheme;

		public System.IO.Abstractions.IFileSystem FileSystem { get; }
		public ScheduleRepositoryConfig Config { get; }
		public event EventHandler<ScheduleScheme> ScheduleSchemeChanged;

		public ScheduleRepository(System.IO.Abstractions.IFileSystem fileSystem, ScheduleRepositoryConfig config)
		{
			FileSystem = fileSystem;
			Config = config;
			// Makes sure the schedule file's directory exists before any save.
			Utilities.CreateDirectory(fileSystem, fileSystem.Path.GetDirectoryName(config.ScheduleFilename));
		}

		public ScheduleScheme GetScheduleScheme()
		{
			if (_cachedScheduleScheme == null)
			{
				_cachedScheduleScheme = LoadSchedule(Config.ScheduleFilename);
			}
			return _cachedScheduleScheme;
		}

		/// <summary>
		/// A missing file, a parse failure or a JSON null all give ScheduleScheme.Empty.
		/// </summary>
		private ScheduleScheme LoadSchedule(string filename)
		{
			if (!FileSystem.File.Exists(filename))
				return ScheduleScheme.Empty;
			try
			{
				var content = FileSystem.File.ReadAllText(filename);
				var scheme = Utilities.DeserializeJson<ScheduleScheme>(content);
				return scheme ?? ScheduleScheme.Empty;
			}
			catch (Exception ex)
			{
				Logger.Debug("Can't parse power schedule from file: " + ex.GetMessage());
				return ScheduleScheme.Empty;
			}
		}

		public void SaveScheduleScheme(ScheduleScheme scheduleScheme)
		{
			// Null is stored as Empty, so saving null deletes the file.
			if (scheduleScheme == null)
			{
				scheduleScheme = ScheduleScheme.Empty;
			}
			
			var oldScheduleScheme = GetScheduleScheme();
			var areEqual = Equals(oldScheduleScheme, scheduleScheme);
			// An unchanged scheme skips both the write and the event, so listeners do not restart.
			if (areEqual) return;
			
			_cachedScheduleScheme = scheduleScheme;
			// Empty is kept as an absent file rather than being serialized.
			if (scheduleScheme == ScheduleScheme.Empty)
			{
				Utilities.SafeDelete(FileSystem, Config.ScheduleFilename);
			}
			else
			{
				var content = JsonConvert.SerializeObject(scheduleScheme);
				Utilities.Save(FileSystem, Config.ScheduleFilename, content);
			}

			ScheduleSchemeChanged?.Invoke(this, scheduleScheme);
		}

		/// <summary>
		/// Raises ScheduleSchemeChanged only if a scheme other than Empty was stored.
		/// </summary>
		public Task ResetDevice()
		{
			SaveScheduleScheme(ScheduleScheme.Empty);
			return Task.CompletedTask;
		}
	}
}
