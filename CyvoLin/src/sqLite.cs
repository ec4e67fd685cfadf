/*
 * Keeps a SQLite catalogue of media files on disk, with one row per file holding its size,
 * duration in seconds, hash, last-write time of day, sign flag and first-stream pixel format, plus
 * a version table. The constructor opens or creates the database, and when the stored version
 * differs or the check throws, CreateBase copies the current file to a BackUP_ file and starts an
 * empty one. RenewDB runs RenewDBTables on its own thread. That scan drops rows for files that are
 * gone, then probes new or changed files from the media, CRM and notification folders, and deletes
 * the backup file once it finishes without error. Static methods pass rows through the static
 * Table and Table_BackUP buffers, while the public Write, Delete and Search use the instance
 * fields Table_Media and Table_Media_BackUP. Both sets share the static connections.
 */
using System;
using System.IO;
using System.Threading;


using Mono.Data.Sqlite;

using RSAEncryptionLib;

namespace CyvoLin
{
	public class sqLite
	{
		/// <summary>
		/// Created in the constructor and loaded with PublicKey.xml from the local settings folder
		/// if that file exists. RenewDBTables uses it to check each media and CRM file against
		/// MainClass.SettingLocal.ClientID.
		/// </summary>
		public static Signature DigitalSign;
		/// <summary>
		/// While true, the scan marks every media and CRM file as signed without checking it.
		/// Sign_DB sets it, and so does RenewDB when CheckFlagStatus returns 2. RenewDBTables
		/// clears it after the CRM loop, so notification files never see it.
		/// </summary>
		public static bool FlagCreateBase = false;
		/// <summary>
		/// True while a scan is under way. Sign_DB returns false while it is set. RenewDBTables
		/// clears it on both its error path and its normal path.
		/// </summary>
		public static bool FlagRenewDB = false;
		/// <summary>
		/// Set to true once the backup connection object has been created. The connection itself is
		/// opened lazily by the first query that needs it. The flag is cleared again when the
		/// backup file is deleted.
		/// </summary>
		public static bool FlagOpen_backUp_DB = false;
		/// <summary>
		/// Stored in the size column of the version row. The constructor compares the stored value
		/// with this string, and any difference rebuilds the database.
		/// </summary>
		private static string VerDB = "0.0.7";
		/// <summary>
		/// Static row buffer for the static methods, which take no row arguments. Callers set name,
		/// SearchTable fills the other fields on a hit, and WriteTable and DeleteTable read the
		/// fields back.
		/// </summary>
		private static Table1 Table = default(Table1);
		/// <summary>
		/// Same role as Table, but for rows looked up in or deleted from the backup database.
		/// </summary>
		private static Table1 Table_BackUP = default(Table1);

		/// <summary>
		/// Shared by every instance and by the scan thread. The constructor or CreateBase reassigns
		/// it, and queries open it when they find it closed.
		/// </summary>
		private static SqliteConnection connection;
		/// <summary>
		/// Points at the BackUP_ file. The file is only read from and pruned, and CloseDBOld
		/// disposes of the connection before the file is deleted.
		/// </summary>
		private static SqliteConnection connection_backUp;
		private string databaseName;
		private static string OLDdatabaseName;
		/// <summary>
		/// Row buffer for the public Write, Delete and Search on the main database. The caller sets
		/// name first.
		/// </summary>
		public Table1 Table_Media;
		/// <summary>
		/// Row buffer for the public Delete and Search on the backup database.
		/// </summary>
		public Table1 Table_Media_BackUP;
		/// <summary>
		/// Every column is stored as TEXT. sign is written as bool.ToString(), so it reads back as
		/// "True" or "False". duaration holds total seconds as a string, and date holds only the
		/// time of day.
		/// </summary>
		public struct Table1{
			public string name;
			public string size;
			public string duaration;
			public string hash;
			public string date;
			public bool sign;
			public string codec;
		}





		/// <summary>
		/// Paths are joined by plain concatenation, so PathDB must end with a separator. For
		/// example, "/data/" and "media.db" give "/data/media.db" for the main file and
		/// "/data/BackUP_media.db" for the backup.
		/// </summary>
		public sqLite (string PathDB, string nameDB)
		{
			DigitalSign = new Signature ();
			if (System.IO.File.Exists (MainClass.SettingLocal.FilePathForSettingLocal + "PublicKey.xml")) {
				DigitalSign.LoadPublicKey (MainClass.SettingLocal.FilePathForSettingLocal + "PublicKey.xml");
			} else {
				Console.WriteLine (MainClass.SettingLocal.FilePathForSettingLocal + "PublicKey not found");
			}
			Console.WriteLine ("DB Required version = " + VerDB);
			databaseName = PathDB + nameDB;
			OLDdatabaseName = PathDB + "BackUP_" + nameDB;

			if (!System.IO.File.Exists (databaseName)) {
				CreateBase ();
				// A freshly created file already holds the current version row, so the version
				// check is skipped.
				return;
			} else {
				connection = new SqliteConnection (string.Format ("Data Source={0};", databaseName));
				// Failures while opening or running VACUUM are ignored here. A file that cannot be
				// read then fails the version check below and is rebuilt.
				try{if (connection.State == System.Data.ConnectionState.Closed) {
						connection.Open ();
	
					}
					using (var command = connection.CreateCommand ()) {
						command.CommandText = "VACUUM;";
						command.ExecuteNonQuery ();
					}
				}catch{
				}
				// The backup connection is prepared before the version check. If the check
				// triggers CreateBase, OpenOLDBase runs again against the newly copied backup.
				OpenOLDBase ();
			}

			try{
				// The name "version" is the lookup key. SearchTable's version case copies the
				// first matching row into Table, so Table.size then holds the stored version.
				Table.name = "version";
				if (!SearchTable (sqTableName.version)) {
					// create new DB
					CreateBase ();

				} else {
					Console.WriteLine ("DB Version = " + Table.size);
					// A stored "0.0.6" against the required "0.0.7" takes this branch. CreateBase
					// then keeps the old rows in the BackUP_ file, where the scan can still read
					// their sign flags.
					if (Table.size != VerDB) {
						CreateBase ();

					}

				}
			}catch{
				CreateBase ();

			}


		}
		/// <summary>
		/// Only builds the connection object, which does not open the file, so the flag is normally
		/// set whenever the backup file exists. If no backup file exists, both the flag and the
		/// connection stay as they were.
		/// </summary>
		void OpenOLDBase(){
			if (System.IO.File.Exists (OLDdatabaseName)) {
				try{	
					connection_backUp = new SqliteConnection (string.Format ("Data Source={0};", OLDdatabaseName));
					FlagOpen_backUp_DB = true;
				}catch{
					FlagOpen_backUp_DB = false;
				}
			}
		}

		/// <summary>
		/// Rebuilds the main database from nothing. It closes the current connection, replaces any
		/// earlier backup with a copy of the current file, deletes the current file, then creates a
		/// new file holding an empty media table and a version row set to VerDB.
		/// </summary>
		void CreateBase ()
		{
			try {
				if (System.IO.File.Exists (databaseName)) {
					CloseDB ();
					if (System.IO.File.Exists (OLDdatabaseName)) {
						System.IO.File.Delete (OLDdatabaseName);
						// The fixed pauses sit between deleting, copying and recreating files and
						// add 0.5 to 1.5 seconds to each rebuild.
						System.Threading.Thread.Sleep (500);
					}
					System.IO.File.Copy (databaseName, OLDdatabaseName);
					System.IO.File.Delete (databaseName);
					System.Threading.Thread.Sleep (1000);
				}
				// Creates an empty file. The tables are added by the two CREATE TABLE commands
				// that follow on a new connection.
				SqliteConnection.CreateFile (databaseName);



				Console.WriteLine (System.IO.File.Exists (databaseName) ? "Create DB" : "Error Create DB");
				connection = new SqliteConnection (string.Format ("Data Source={0};", databaseName));
				// The connection is opened inside the first using block and stays open for the
				// second CREATE and for WriteTable.
				using (SqliteCommand createTable = new SqliteCommand ("CREATE TABLE media (name TEXT, size TEXT, duaration TEXT,hash TEXT,date TEXT,sign TEXT,codec TEXT);", connection)) {
					connection.Open ();
					createTable.ExecuteNonQuery ();
				}
				using (SqliteCommand createTable = new SqliteCommand ("CREATE TABLE version (name TEXT, size TEXT);", connection)) {

					createTable.ExecuteNonQuery ();
				}
				Table.name = "version";
				Table.size = VerDB;
				// WriteTable's delete step has no version case, so this simply inserts the single
				// version row into the new table.
				WriteTable (sqTableName.version);
			} catch (Exception err) {
				// Errors are logged and not rethrown, so callers such as Sign_DB and the
				// constructor cannot tell whether the rebuild worked.
				Console.WriteLine (err.ToString ());
			}
			// Runs on both success and failure, so a backup copied in this call is attached right
			// away.
			OpenOLDBase ();
		}
		/// <summary>
		/// Returns false at once if a scan is running. Otherwise it rebuilds the database and
		/// starts a scan in which every media and CRM file is marked signed. A true result means
		/// only that the scan thread was started, not that it finished.
		/// </summary>
		public bool Sign_DB(){
			if (FlagRenewDB){
				return false;

			}
			FlagRenewDB = true;
			try{
				FlagCreateBase = true;
				CreateBase();
				RenewDB();
			}catch{
				return false;
			}
			return true;
		}

		public void RenewDB ()
		{

			// A status of 2 also turns on the sign-everything mode for this scan.
			if (TimeLicence.FlagForDemo.CheckFlagStatus () == 2) {
				FlagCreateBase = true;
			}
			FlagRenewDB = true;
			Thread Th_RenewDB = new Thread (new ParameterizedThreadStart (RenewDBTables));
			// The empty-string argument is not read by RenewDBTables.
			Th_RenewDB.Start ((string)"");



		}  

		static void RenewDBTables (object arg)
		{
			// These listings sit outside any try block, so a missing folder throws before any row
			// is touched.
			string[] files = Directory.GetFiles (MainClass.SettingLocal.FilePathForMedia);
			string[] filesCRM = Directory.GetFiles (MainClass.SettingLocal.FilePathForMediaCRM);
			string[] filesNotification = Directory.GetFiles (MainClass.SettingLocal.FilePathForLogo);
		



			// удаление удаленных файлов
			try {
				
				// First pass: each row of the main media table is kept only if its name matches a
				// file currently on disk.
				using (SqliteCommand command = new SqliteCommand ("SELECT * FROM 'media';", connection)) {
					if (connection.State == System.Data.ConnectionState.Closed) {
						connection.Open ();

					}
					using (SqliteDataReader reader = command.ExecuteReader ()) {
				






						foreach (var record in reader) {
							// Table.name is set here because DeleteTable below deletes by
							// Table.name.
							Table.name = ((System.Data.Common.DbDataRecord)record) ["name"].ToString ();




							// поиск файла 
							string strCheck = Table.name;
							bool Not_Found = true;
							// Each folder has its own key form: a bare file name for the media
							// folder, Setting.mediaCRM plus the file name for the CRM folder, and
							// "notifications/" plus the file name for the logo folder. A row named
							// "notifications/a.png" survives only if a.png is in the logo folder.
							foreach (var file4check in files) {

								string RenewMediaPath = Path.GetFileName (file4check);
								if (RenewMediaPath == strCheck) {
									Not_Found = false;
									break;
								}
							}

							if (Not_Found) {
								foreach (var file4check in filesCRM) {

									string RenewCRMMediaPath = Setting.mediaCRM + Path.GetFileName (file4check);
									if (RenewCRMMediaPath == strCheck) {
										Not_Found = false;
										break;
									}
								}
							}
							if (Not_Found) {
								foreach (var file4check in filesNotification) {

									string NotificationPath = "notifications/" + Path.GetFileName (file4check);
									if (NotificationPath == strCheck) {
										Not_Found = false;
										break;
									}
								}
							}
							if (Not_Found) {
								// Deletes every row with this exact name from the main database
								// while the reader is still open on the same connection.
								DeleteTable (sqTableName.media);
							}
						}
					}
				
				}
			} catch {

			}
		
			// Second pass: applies the same pruning to the backup database, so only rows for files
			// still on disk remain for sign lookups.
			if (FlagOpen_backUp_DB) {
				try {

					using (SqliteCommand command = new SqliteCommand ("SELECT * FROM 'media';", connection_backUp)) {
						if (connection_backUp.State == System.Data.ConnectionState.Closed) {
							connection_backUp.Open ();

						}
						using (SqliteDataReader reader = command.ExecuteReader ()) {







							foreach (var record in reader) {
								Table_BackUP.name = ((System.Data.Common.DbDataRecord)record) ["name"].ToString ();




								// поиск файла 
								string strCheck = Table_BackUP.name;

								bool Not_Found = true;
								foreach (var file4check in files) {

									string RenewMediaPath = Path.GetFileName (file4check);
									if (RenewMediaPath == strCheck) {
										Not_Found = false;
										break;
									}
								}

								if (Not_Found) {
									foreach (var file4check in filesCRM) {

										string RenewCRMMediaPath = Setting.mediaCRM + Path.GetFileName (file4check);
										if (RenewCRMMediaPath == strCheck) {
											Not_Found = false;
											break;
										}
									}
								}
								if (Not_Found) {
									foreach (var file4check in filesNotification) {

										string NotificationPath = "notifications/" + Path.GetFileName (file4check);
										if (NotificationPath == strCheck) {
											Not_Found = false;
											break;
										}
									}
								}
								if (Not_Found) {
									// Each backup deletion also runs VACUUM on the backup file,
									// once per removed row.
									DeleteTable (sqTableName.backUP);
								}
							}
						}
					}
				} catch {

				}
			}
		
			// Third pass: every file in the three folders gets a row. A file with no row is probed
			// and written, a row with the same size and time string is left alone, and any other
			// row is recomputed.
			try {
				foreach (var file in files) {



					Table.name = Path.GetFileName (file);
					FileInfo fileInfo = new FileInfo (file);
					// On a hit, SearchTable overwrites Table with the stored row. The else branch
					// below relies on those stored size and date values.
					if (!SearchTable (sqTableName.media)) {

						// Waits at most 3000 ms for the probe mutex. The wait result is not
						// checked before the work goes ahead.
						MainClass.mut_FFPROBE.WaitOne (3000);
						Table.size = fileInfo.Length.ToString ();
						if (FlagCreateBase) {
							Table.sign = true;
						} else {
							


							// A file that fails the check can still count as signed if the backup
							// database holds a row with the same name whose sign is True.
							Table.sign = DigitalSign.PublicDecryptionFile (file, MainClass.SettingLocal.ClientID);
							if (!Table.sign) {
								Table_BackUP.name = Table.name;
								try{
									// With no backup open, or no matching row, SearchTable returns
									// false, so the sign stays false.
									if(SearchTable(sqTableName.backUP)){
										Table.sign = Table_BackUP.sign;
									}
								}catch{
								}
							}
						}



						try {
							FFmpegMediaInfo info = new FFmpegMediaInfo (file);

							Table.duaration = info.Duration.TotalSeconds.ToString ();
							Table.codec = info.Streams [0].PixelFormat;
							// Only the first stream's aspect ratio and pixel format are looked at.
							if (info.Streams [0].DisplayAspectRation != "1:1") {
	
								MainClass.SetAspectRatio_1_1 (file);
								MainClass.mut_FFMPEG.WaitOne (3000);
								// A new FileInfo is built after SetAspectRatio_1_1 so that size
								// and write time are read afresh from disk, and the hash is taken
								// after that call.
								fileInfo = new FileInfo (file);
								Table.size = fileInfo.Length.ToString ();
								Table.hash = PlayList.ComputeMD5Checksum (file);
								// ToShortTimeString keeps only the time of day in the current
								// culture, for example "14:05". The calendar date is not part of
								// the value that later change checks compare.
								Table.date = fileInfo.LastWriteTime.ToShortTimeString ();
								MainClass.mut_FFMPEG.ReleaseMutex ();
							} else {
								Table.hash = PlayList.ComputeMD5Checksum (file);
								Table.date = fileInfo.LastWriteTime.ToShortTimeString ();

							}


						} catch {
							// If probing fails, the row is still written with duration "0" and
							// codec and date set to "error". The "error" date never equals a real
							// time string, so the file is probed again on the next scan. The hash
							// is the file's own.
							Table.duaration = "0";
							Table.codec = "error";
							Table.date = "error";
							Table.hash = PlayList.ComputeMD5Checksum (file);
						}

						// WriteTable deletes any row with this name first, so every file ends with
						// a single row.
						WriteTable (sqTableName.media);
						MainClass.mut_FFPROBE.ReleaseMutex ();

					} else {
						// Change detection compares only length and time-of-day strings, ignoring
						// case. Equal length with last-write times of 14:05 and 14:05 counts as
						// unchanged, and the probe is skipped.
						if (String.Compare (Table.size, fileInfo.Length.ToString (), true) == 0) {
							if (String.Compare (Table.date, fileInfo.LastWriteTime.ToShortTimeString (), true) == 0) {
	

								continue;
							}
						}
						// пересчитываем значения и записываем в базу
						MainClass.mut_FFPROBE.WaitOne (3000);
						Table.size = fileInfo.Length.ToString ();
						// The sign is worked out again on every recompute, so a file that now
						// passes the check, or a rebuild mode that is switched on, changes the
						// stored flag.
						if (FlagCreateBase) {
							Table.sign = true;
						} else {
							Table.sign = DigitalSign.PublicDecryptionFile (file, MainClass.SettingLocal.ClientID);
							if (!Table.sign) {
								Table_BackUP.name = Table.name;
								try{
									if(SearchTable(sqTableName.backUP)){
										Table.sign = Table_BackUP.sign;
									}
								}catch{
								}
							}
						}

						try {
							FFmpegMediaInfo info = new FFmpegMediaInfo (file);
							Table.duaration = info.Duration.TotalSeconds.ToString ();
							Table.codec = info.Streams [0].PixelFormat;
							if (info.Streams [0].DisplayAspectRation != "1:1") {

								MainClass.SetAspectRatio_1_1 (file);
								MainClass.mut_FFMPEG.WaitOne (3000);
								fileInfo = new FileInfo (file);
								Table.hash = PlayList.ComputeMD5Checksum (file);
								Table.size = fileInfo.Length.ToString ();
								Table.date = fileInfo.LastWriteTime.ToShortTimeString ();
								MainClass.mut_FFMPEG.ReleaseMutex ();
							} else {
								Table.hash = PlayList.ComputeMD5Checksum (file);

								Table.date = fileInfo.LastWriteTime.ToShortTimeString ();
							}
						} catch {
							Table.duaration = "0";
							Table.codec = "error";
							Table.date = "error";
							Table.hash = PlayList.ComputeMD5Checksum (file);
						}

						WriteTable (sqTableName.media);
						MainClass.mut_FFPROBE.ReleaseMutex ();
					}

				}
			
				// обработчик для роликов из CRM

				foreach (var file in filesCRM) {
					// CRM rows are keyed with the Setting.mediaCRM prefix, matching the form
					// checked in the pruning pass.
					Table.name = Setting.mediaCRM + Path.GetFileName (file);
					FileInfo fileInfo = new FileInfo (file);
					if (!SearchTable (sqTableName.media)) {
						MainClass.mut_FFPROBE.WaitOne (3000);
						Table.size = fileInfo.Length.ToString ();
						if (FlagCreateBase) {
							Table.sign = true;
						} else {
							Table.sign = DigitalSign.PublicDecryptionFile (file, MainClass.SettingLocal.ClientID);
							if (!Table.sign) {
								Table_BackUP.name = Table.name;
								try{
									if(SearchTable(sqTableName.backUP)){
										Table.sign = Table_BackUP.sign;
									}
								}catch{
								}
							}
						}

						try {
							FFmpegMediaInfo info = new FFmpegMediaInfo (file);

							Table.duaration = info.Duration.TotalSeconds.ToString ();
							Table.codec = info.Streams [0].PixelFormat;
							if (info.Streams [0].DisplayAspectRation != "1:1") {
					
								MainClass.SetAspectRatio_1_1 (file);
								MainClass.mut_FFMPEG.WaitOne (3000);
								fileInfo = new FileInfo (file);
								Table.size = fileInfo.Length.ToString ();
								Table.hash = PlayList.ComputeMD5Checksum (file);
								Table.date = fileInfo.LastWriteTime.ToShortTimeString ();
								MainClass.mut_FFMPEG.ReleaseMutex ();
							} else {
								Table.hash = PlayList.ComputeMD5Checksum (file);

								Table.date = fileInfo.LastWriteTime.ToShortTimeString ();
							}
						} catch {
							Table.duaration = "0";
							Table.codec = "error";
							Table.date = "error";
							Table.hash = PlayList.ComputeMD5Checksum (file);
						}

						WriteTable (sqTableName.media);
						MainClass.mut_FFPROBE.ReleaseMutex ();

					} else {
						if (String.Compare (Table.size, fileInfo.Length.ToString (), true) == 0) {
							if (String.Compare (Table.date, fileInfo.LastWriteTime.ToShortTimeString (), true) == 0) {
								continue;
							}
						}
						// пересчитываем значения и записываем в базу
						MainClass.mut_FFPROBE.WaitOne (3000);
						Table.size = fileInfo.Length.ToString ();
						if (FlagCreateBase) {
							Table.sign = true;
						} else {
							Table.sign = DigitalSign.PublicDecryptionFile (file, MainClass.SettingLocal.ClientID);
							if (!Table.sign) {
								Table_BackUP.name = Table.name;
								try{
									if(SearchTable(sqTableName.backUP)){
										Table.sign = Table_BackUP.sign;
									}
								}catch{
								}
							}
						}

						try {
							FFmpegMediaInfo info = new FFmpegMediaInfo (file);
							Table.duaration = info.Duration.TotalSeconds.ToString ();
							Table.codec = info.Streams [0].PixelFormat;
							if (info.Streams [0].DisplayAspectRation != "1:1") {
								
								MainClass.SetAspectRatio_1_1 (file);
								MainClass.mut_FFMPEG.WaitOne (3000);
								fileInfo = new FileInfo (file);
								Table.size = fileInfo.Length.ToString ();
								Table.hash = PlayList.ComputeMD5Checksum (file);
								Table.date = fileInfo.LastWriteTime.ToShortTimeString ();
								MainClass.mut_FFMPEG.ReleaseMutex ();
							} else {
								Table.date = fileInfo.LastWriteTime.ToShortTimeString ();
								Table.hash = PlayList.ComputeMD5Checksum (file);

							}
						} catch {
							Table.duaration = "0";
							Table.codec = "error";
							Table.date = "error";
							Table.hash = PlayList.ComputeMD5Checksum (file);
						}
						WriteTable (sqTableName.media);
						MainClass.mut_FFPROBE.ReleaseMutex ();
					}

				}
				// SaveDemoFlags runs only after a sign-everything scan has covered both the media
				// and CRM folders.
				if (FlagCreateBase) {
					TimeLicence.FlagForDemo.SaveDemoFlags ();
				}
				// Cleared before the notification loop, which sets sign to true by itself.
				FlagCreateBase = false;
				// добавления файлов уведомлений
				foreach (var file in filesNotification) {
					// Notification rows are keyed as "notifications/" plus the file name, and no
					// signature check is run on them.
					Table.name = "notifications/" + Path.GetFileName (file);
					FileInfo fileInfo = new FileInfo (file);
		




					if (!SearchTable (sqTableName.media)) {
						MainClass.mut_FFPROBE.WaitOne (3000);
				
						Table.size = fileInfo.Length.ToString ();


						try {
							FFmpegMediaInfo info = new FFmpegMediaInfo (file);
							Table.duaration = info.Duration.TotalSeconds.ToString ();
							Table.codec = info.Streams [0].PixelFormat;
							if (info.Streams [0].DisplayAspectRation != "1:1") {
								
								MainClass.SetAspectRatio_1_1 (file);
								MainClass.mut_FFMPEG.WaitOne (3000);
								fileInfo = new FileInfo (file);
								Table.size = fileInfo.Length.ToString ();
								Table.hash = PlayList.ComputeMD5Checksum (file);
								Table.date = fileInfo.LastWriteTime.ToShortTimeString ();
								MainClass.mut_FFMPEG.ReleaseMutex ();
							} else {
								Table.hash = PlayList.ComputeMD5Checksum (file);

								Table.date = fileInfo.LastWriteTime.ToShortTimeString ();
							}
						} catch {
							Table.duaration = "0";
							Table.codec = "error";
							Table.date = "error";
							Table.hash = PlayList.ComputeMD5Checksum (file);
						}
						// Every notification file is stored as signed, whether or not probing
						// worked.
						Table.sign = true;

						WriteTable (sqTableName.media);
						MainClass.mut_FFPROBE.ReleaseMutex ();

					} else {
						
						if (String.Compare (Table.size, fileInfo.Length.ToString (), true) == 0) {
							if (String.Compare (Table.date, fileInfo.LastWriteTime.ToShortTimeString (), true) == 0) {
								continue;
							}
						}
						// пересчитываем значения и записываем в базу
						MainClass.mut_FFPROBE.WaitOne (3000);
					
						Table.size = fileInfo.Length.ToString ();

						try {
							FFmpegMediaInfo info = new FFmpegMediaInfo (file);
							Table.duaration = info.Duration.TotalSeconds.ToString ();

							Table.codec = info.Streams [0].PixelFormat;
							if (info.Streams [0].DisplayAspectRation != "1:1") {
								
								MainClass.SetAspectRatio_1_1 (file);
								MainClass.mut_FFMPEG.WaitOne (3000);
								fileInfo = new FileInfo (file);
								Table.size = fileInfo.Length.ToString ();
								Table.hash = PlayList.ComputeMD5Checksum (file);
								Table.date = fileInfo.LastWriteTime.ToShortTimeString ();
								MainClass.mut_FFMPEG.ReleaseMutex ();
							} else {
								Table.date = fileInfo.LastWriteTime.ToShortTimeString ();
								Table.hash = PlayList.ComputeMD5Checksum (file);

							}
						} catch {
							Table.duaration = "0";
							Table.codec = "error";
							Table.date = "error";
							Table.hash = PlayList.ComputeMD5Checksum (file);
						}
						Table.sign = true;
						WriteTable (sqTableName.media);
						MainClass.mut_FFPROBE.ReleaseMutex ();
					}

				}

		
			} catch {
				// An error anywhere in the third pass stops the scan. The flag is cleared, and the
				// backup file is kept for the next run.
				Console.WriteLine ("Error RenewDBTables");
				FlagRenewDB = false;
				return;
			}

			FlagRenewDB = false;
			// After a full scan, the backup connection is closed and the backup file removed, so
			// later sign checks cannot fall back to it.
			if (System.IO.File.Exists (OLDdatabaseName)) {
				CloseDBOld ();
				FlagOpen_backUp_DB = false;
				System.IO.File.Delete (OLDdatabaseName);
			}

		}

		/// <summary>
		/// Replaces the row named Table_Media.name with the values in Table_Media. Only the media
		/// case inserts anything, and any other table value returns true with nothing written.
		/// </summary>
		public bool Write (sqTableName TableName)
		{
			try {
				// Removes earlier rows with the same name first. Writing "a.mp4" twice therefore
				// leaves one row, and a failed delete does not stop the insert.
				Delete (TableName);
			} catch { }

			try {
				switch (TableName) {
				case sqTableName.media:
				{

						using (SqliteCommand add = new SqliteCommand ("INSERT INTO 'media' ('name', 'size','duaration','hash','date','sign','codec') VALUES (@name, @size, @duaration, @hash, @date, @sign, @codec);", connection)) {
						add.Parameters.AddWithValue ("@name", Table_Media.name);
						add.Parameters.AddWithValue ("@size", Table_Media.size);
						add.Parameters.AddWithValue ("@duaration", Table_Media.duaration);
						add.Parameters.AddWithValue ("@hash", Table_Media.hash);
						add.Parameters.AddWithValue ("@date", Table_Media.date);
						// The bool is stored as its string form, "True" or "False", which Search
						// later turns back into a bool with Convert.ToBoolean.
						add.Parameters.AddWithValue ("@sign", Table_Media.sign.ToString ());
						add.Parameters.AddWithValue ("@codec", Table_Media.codec);
						if (connection.State == System.Data.ConnectionState.Closed) {
							connection.Open ();

						}
						add.ExecuteNonQuery ();
					}
				}
				break;
				}
				return true;
			} catch {
				return false;
			}

		}
//=====================================================================TABLE BEGIN========================================
		static bool WriteTable (sqTableName TableName)
		{
			// Static twin of Write, driven by the Table buffer. It returns false if the insert
			// throws.
			try {
				// DeleteTable has no version case, so version writes only append.
				DeleteTable (TableName);
			} catch { }

			try {
				switch (TableName) {
				case sqTableName.media:
				{

								using (SqliteCommand add = new SqliteCommand ("INSERT INTO 'media' ('name', 'size','duaration','hash','date','sign','codec') VALUES (@name, @size, @duaration, @hash, @date, @sign, @codec);", connection)) {
							add.Parameters.AddWithValue ("@name", Table.name);
							add.Parameters.AddWithValue ("@size", Table.size);
							add.Parameters.AddWithValue ("@duaration", Table.duaration);
							add.Parameters.AddWithValue ("@hash", Table.hash);
							add.Parameters.AddWithValue ("@date", Table.date);
							add.Parameters.AddWithValue ("@sign", Table.sign.ToString ());
							add.Parameters.AddWithValue ("@codec", Table.codec);
							if (connection.State == System.Data.ConnectionState.Closed) {
								connection.Open ();

							}
							add.ExecuteNonQuery ();
						}
					}
					break;
				case sqTableName.version:
					{
						using (SqliteCommand add = new SqliteCommand ("INSERT INTO 'version' ('name', 'size') VALUES (@name, @size);", connection)) {
							add.Parameters.AddWithValue ("@name", Table.name);
							add.Parameters.AddWithValue ("@size", Table.size);
							if (connection.State == System.Data.ConnectionState.Closed) {
								connection.Open ();

							}
							add.ExecuteNonQuery ();
						}
					}
					break;

				}

				return true;
			} catch {
				return false;
			}

		}


		/// <summary>
		/// Looks up Table.name, or Table_BackUP.name for the backup, and on a hit copies the stored
		/// columns into that same buffer. Any exception, such as a backup connection that was never
		/// created, gives false.
		/// </summary>
		static bool SearchTable (sqTableName TableName)
		{
			try {



				switch (TableName) {
				case sqTableName.backUP:
					// LIKE with surrounding % returns every row whose name contains the key.
					// "a.mp4" also pulls in "xa.mp4", and _ or % in the key act as wildcards, so
					// the loop keeps only an exact match.
					using (var command = new SqliteCommand ("SELECT * FROM media WHERE name LIKE '%' || @name || '%';", connection_backUp)) {
						command.Parameters.AddWithValue ("@name", Table_BackUP.name);

						if (connection_backUp.State == System.Data.ConnectionState.Closed) {
							connection_backUp.Open ();

						}
						using (var reader = command.ExecuteReader ()) {

							foreach (System.Data.Common.DbDataRecord record in reader) {
								if (Table_BackUP.name == record ["name"].ToString ()) {
									Table_BackUP.size = record ["size"].ToString ();
									Table_BackUP.duaration = record ["duaration"].ToString ();
									Table_BackUP.hash = record ["hash"].ToString ();
									Table_BackUP.date = record ["date"].ToString ();
									// Reads back the "True" or "False" text written by WriteTable.
									// Any other text throws, which the outer catch turns into
									// false.
									Table_BackUP.sign = Convert.ToBoolean (record ["sign"]);
									Table_BackUP.codec = record ["codec"].ToString ();
									return true;
								}
							}
							return false;
						}
					}


				case sqTableName.media:
					{
						using (var command = new SqliteCommand ("SELECT * FROM media WHERE name LIKE '%' || @name || '%';", connection)) {
							command.Parameters.AddWithValue ("@name", Table.name);

							if (connection.State == System.Data.ConnectionState.Closed) {
								connection.Open ();

							}
							using (var reader = command.ExecuteReader ()) {

								foreach (System.Data.Common.DbDataRecord record in reader) {
									if (Table.name == record ["name"].ToString ()) {
										Table.size = record ["size"].ToString ();
										Table.duaration = record ["duaration"].ToString ();
										Table.hash = record ["hash"].ToString ();
										Table.date = record ["date"].ToString ();
										Table.sign = Convert.ToBoolean (record ["sign"]);
										Table.codec = record ["codec"].ToString ();
										return true;
									}
								}
								return false;
							}
						}
					}

				case sqTableName.version:
					{
						// Unlike the other cases, the first row whose name contains the key is
						// taken without an exact check, and its name overwrites Table.name.
						using (var command = new SqliteCommand ("SELECT * FROM version WHERE name LIKE '%' || @name || '%';", connection)) {
							command.Parameters.AddWithValue ("@name", Table.name);

							if (connection.State == System.Data.ConnectionState.Closed) {
								connection.Open ();

							}
							using (var reader = command.ExecuteReader ()) {

								foreach (System.Data.Common.DbDataRecord record in reader) {
									Table.name = record ["name"].ToString ();
									Table.size = record ["size"].ToString ();
									return true;
								}
								return false;
							}
						}
					}
				}

				// Reached only for a table value with no case, which counts as found.
				return true;
			} catch {
				return false;
			}
		}

		/// <summary>
		/// Removes only the rows whose name equals Table_Media.name.
		/// </summary>
		public bool Delete (sqTableName TableName)
		{
			try {
				switch (TableName) {
				case sqTableName.media:
					{

						// Deletes by exact equality, not by LIKE, so only rows named exactly
						// Table_Media.name go.
						using (var command = new SqliteCommand ("DELETE FROM media WHERE name = @name;", connection)) {
							command.Parameters.AddWithValue ("@name", Table_Media.name);
							if (connection.State == System.Data.ConnectionState.Closed) {
								connection.Open ();

							}
							command.ExecuteNonQuery ();
						}

					}
					break;
				case sqTableName.backUP:
					{

						// The backup case deletes by Table_Media_BackUP.name on the backup
						// connection, not by Table_Media.name.
						using (var command = new SqliteCommand ("DELETE FROM media WHERE name = @name;", connection_backUp)) {
							command.Parameters.AddWithValue ("@name", Table_Media_BackUP.name);
							if (connection_backUp.State == System.Data.ConnectionState.Closed) {
								connection_backUp.Open ();

							}
							command.ExecuteNonQuery ();
						}

					}
					break;
				}
				return true;
			} catch {
				return false;
			}
		}

		/// <summary>
		/// Removes rows whose name equals Table.name or Table_BackUP.name. Backup deletions are
		/// followed by a VACUUM on the backup file.
		/// </summary>
		static bool DeleteTable (sqTableName TableName)
		{
			try {


				// A table value with no case, such as version, deletes nothing and returns true.
				switch (TableName) {
				case sqTableName.media:
					{

						using (var command = new SqliteCommand ("DELETE FROM media WHERE name = @name;", connection)) {
							command.Parameters.AddWithValue ("@name", Table.name);
							if (connection.State == System.Data.ConnectionState.Closed) {
								connection.Open ();

							}
							command.ExecuteNonQuery ();
						}

					}
					break;
				case sqTableName.backUP:
					{

						using (var command = new SqliteCommand ("DELETE FROM media WHERE name = @name;", connection_backUp)) {
							command.Parameters.AddWithValue ("@name", Table_BackUP.name);
							if (connection_backUp.State == System.Data.ConnectionState.Closed) {
								connection_backUp.Open ();

							}
							command.ExecuteNonQuery ();
							// Parameters are cleared before the same command object is reused for
							// VACUUM, which takes none.
							command.Parameters.Clear ();
							command.CommandText = "vacuum;";
							command.ExecuteNonQuery ();

						}

					}
					break;
				}
				return true;
			} catch {
				return false;
			}
		}
  
		/// <summary>
		/// Public twin of SearchTable using Table_Media and Table_Media_BackUP. It uses the same
		/// contains-then-exact-match lookup and fills the buffer on a hit.
		/// </summary>
		public bool Search (sqTableName TableName)
		{
			try {
				switch (TableName) {
				case sqTableName.media:
				{
						using (var command = new SqliteCommand ("SELECT * FROM media WHERE name LIKE '%' || @name || '%';", connection)) {
						command.Parameters.AddWithValue ("@name", Table_Media.name);
						if (connection.State == System.Data.ConnectionState.Closed) {
							connection.Open ();

						}
						using (var reader = command.ExecuteReader ()) {

							foreach (System.Data.Common.DbDataRecord record in reader) {
								if (Table_Media.name == record ["name"].ToString ()) {
									Table_Media.size = record ["size"].ToString ();
									Table_Media.duaration = record ["duaration"].ToString ();
									Table_Media.hash = record ["hash"].ToString ();
									Table_Media.date = record ["date"].ToString ();
									Table_Media.sign = Convert.ToBoolean (record ["sign"]);
									Table_Media.codec = record ["codec"].ToString ();
									return true;
								}
							}
							return false;
						}
					}
				}
				case sqTableName.backUP:
				{
						using (var command = new SqliteCommand ("SELECT * FROM media WHERE name LIKE '%' || @name || '%';", connection_backUp)) {
						command.Parameters.AddWithValue ("@name", Table_Media_BackUP.name);
						if (connection_backUp.State == System.Data.ConnectionState.Closed) {
							connection_backUp.Open ();

						}
						using (var reader = command.ExecuteReader ()) {

							foreach (System.Data.Common.DbDataRecord record in reader) {
								if (Table_Media_BackUP.name == record ["name"].ToString ()) {
									Table_Media_BackUP.size = record ["size"].ToString ();
									Table_Media_BackUP.duaration = record ["duaration"].ToString ();
									Table_Media_BackUP.hash = record ["hash"].ToString ();
									Table_Media_BackUP.date = record ["date"].ToString ();
									Table_Media_BackUP.sign = Convert.ToBoolean (record ["sign"]);
									Table_Media_BackUP.codec = record ["codec"].ToString ();
	
									return true;
								}
							}
							return false;
						}
					}
				}
				}
				// A table value with no case, including version, returns true without running a
				// query.
				return true;
			} catch {
				Console.WriteLine ("Error Search");
				return false;
			}
		}


		/// <summary>
		/// Closes and disposes of the shared main connection. Errors, including a connection that
		/// was never set, are swallowed.
		/// </summary>
		public void CloseDB(){
			try{
				connection.Close ();
				connection.Dispose ();
			}catch{}
		}
		/// <summary>
		/// Closes and disposes of the backup connection so that the backup file can be deleted.
		/// Errors are swallowed here too.
		/// </summary>
		public static void CloseDBOld(){
			try{
				connection_backUp.Close ();
				connection_backUp.Dispose ();
			}catch{}
		}
	}
}
