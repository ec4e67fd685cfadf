/*
 * Keeps an append-only current chunk file of length-delimited protobuf records and rolls it into
 * numbered gzip archives, which are read back, listed and deleted oldest first. The current file
 * starts with a header holding a date pivot and the chunk's starting sequence number. Each later
 * record is a type byte followed by a delimited record. Repeated strings are written once as
 * declarations and then referred to by id, and dates are stored as deltas. When the record count
 * reaches ChunkRecordCount, the chunk is compressed to the next index, a fresh file and header are
 * started, and the oldest archives are dropped while their total exceeds MaxArchiveSizeKb.
 * Subclasses supply record serialization and the reader. State changes go through one lock object,
 * which nested calls re-enter.
 */
using Google.Protobuf;
using PelriVel;
using PelriVel.Services;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.IO.Abstractions;
using System.IO.Compression;
using System.Linq;

namespace LogStorage
{
    public abstract partial class LogStorage<T> : ILogStorage<T>
    {
        private const string CurrentFilename = "currentLog.bin";
        private const string FileExtension = "zip";

        private readonly string _currentLogPath;
        private Stream _fileStream;
        /// <summary>
        /// The string tables belong to the current chunk only: text to id here, id to text below.
        /// WriteHeader resets them, and ReadHeader restores them from an existing file.
        /// </summary>
        private Dictionary<string, int> _idMap;
        private Dictionary<int, string> _textMap;
        /// <summary>
        /// Next string id. After reopening a file, it continues at the reader's MaxId + 1 so new
        /// ids do not collide with declared ones.
        /// </summary>
        private int _currentId;
        private int _currentFileIndex;
        /// <summary>
        /// Oldest archive first. The list is replaced with a new one on every change, not modified
        /// in place.
        /// </summary>
        private ImmutableList<ArchiveInfo> _archiveFiles;
        /// <summary>
        /// True from a fresh header until the first Add, so CurrentSizeKb does not count a
        /// header-only current file.
        /// </summary>
        private bool _isCurrentLogFileEmpty;
        /// <summary>
        /// Date of the last written record, or the header pivot, from which the next date delta is
        /// measured.
        /// </summary>
        private long _currentDate;
        /// <summary>
        /// Sequence number of the first record in the current chunk. It is persisted to
        /// SequenceNumberFilepath when one is set.
        /// </summary>
        private long _chunkStartSequenceNumber;
        private readonly object _lockObject = new object();

        public int ChunkRecordCount { get; }

        public int MaxArchiveSizeKb { get; }

        public int ArchiveCount => _archiveFiles?.Count ?? 0;

        public int CurrentRecordCount { get; private set; }

        public string DirectoryPath { get; }

        public string SequenceNumberFilepath { get; }

        public IFileSystemSyncHandler FileSystemSyncHandler { get; }

        public IFileSystem FileSystem { get; }

        public int CurrentSizeKb
        {
            get
            {
                // A header-only current file is left out of the size.
                if (_isCurrentLogFileEmpty)
                {
                    return ArchivesSizeKb;
                }

                var size = _archiveFiles.Sum(a => a.FileInfo.Length);
                size += _fileStream.Length;
                // Rounds up to whole kilobytes. For example, 1025 bytes gives (1025 + 1023) / 1024
                // = 2.
                return (int) ((size + 1023) / 1024);
            }
        }

        public int ArchivesSizeKb => (int) ((_archiveFiles.Sum(a => a.FileInfo.Length) + 1023) / 1024);

        protected LogStorage(string path,
            int chunkRecordCount,
            int maxArchiveSizeKb,
            string sequenceNumberFilepath,
            IFileSystemSyncHandler fileSystemSyncHandler,
            IFileSystem fileSystem)
        {

            DirectoryPath = path;
            FileSystem = fileSystem;
            ChunkRecordCount = chunkRecordCount;
            MaxArchiveSizeKb = maxArchiveSizeKb;
            FileSystemSyncHandler = fileSystemSyncHandler;
            SequenceNumberFilepath = sequenceNumberFilepath;
            _idMap = new Dictionary<string, int>();
            _textMap = new Dictionary<int, string>();
            _currentLogPath = FileSystem.Path.Combine(DirectoryPath, CurrentFilename);

            // Archives are loaded first because opening the current file can call ReadHeader,
            // whose recovery path uses Add and may archive. It is locked for the same reason.
            LoadArchiveFiles();

            lock (_lockObject)
            {
                InitCurrentLogFile();
            }
        }

        /// <summary>
        /// Archives left by earlier runs are "&lt;index&gt;.zip" files in the directory. They are
        /// taken lowest index (oldest) first, and numbering goes on after the highest one.
        /// </summary>
        private void LoadArchiveFiles()
        {
            FileSystem.Directory.CreateDirectory(DirectoryPath);
            // Names that are not plain non-negative integers, such as a.zip, get index -1 and are
            // skipped.
            var archives = FileSystem.Directory.GetFiles(DirectoryPath, $"*.{FileExtension}")
                .Select(p => (Path: p, Index: int.TryParse(FileSystem.Path.GetFileNameWithoutExtension(p), out var index) ? index : -1))
                .Where(a => a.Index >= 0)
                .OrderBy(a => a.Index)
                .ToList();

            _archiveFiles = archives.Select(a => new ArchiveInfo(a.Path, FileSystem)).ToImmutableList();
            // Numbering continues after the highest index. For example, 3.zip and 7.zip give 8 for
            // the next archive.
            _currentFileIndex = archives.Count > 0 ? archives[archives.Count - 1].Index + 1 : 0;
        }

        private long ReadSequenceNumber()
        {
            // Without a configured path, the sequence starts at 0 and nothing is persisted.
            if (string.IsNullOrEmpty(SequenceNumberFilepath))
            {
                return 0;
            }

            if (Utilities.TryParse<long>(FileSystem, SequenceNumberFilepath, long.Parse, out var result))
            {
                // If parsing does not succeed, the sequence restarts at 0.
                return result;
            }

            return 0;
        }

        private void WriteSequenceNumber(long sequenceNumber)
        {
            if (string.IsNullOrEmpty(SequenceNumberFilepath))
            {
                return;
            }

            try
            {
                Utilities.SafeSave(FileSystem, SequenceNumberFilepath, sequenceNumber.ToString());
            }
            catch (Exception e)
            {
                // A failed write is logged rather than thrown, so archiving still completes.
                Logger.Error("Can't write log sequence number: ", e.Message);
            }
        }

        private void InitCurrentLogFile()
        {
            // OpenOrCreate keeps an existing file, so a chunk left by an earlier run is continued.
            _fileStream = FileSystem.FileStream.Create(_currentLogPath, FileMode.OpenOrCreate, FileAccess.ReadWrite);
            _chunkStartSequenceNumber = ReadSequenceNumber();

            // A zero-length file is new and gets a header. Otherwise its records are read back to
            // restore counters and string tables.
            if (_fileStream.Length == 0)
            {
                WriteHeader();
            }
            else
            {
                ReadHeader();
            }
        }

        private int AddTextDeclaration(string text)
        {
            var id = GetNextId();

            var record = new StringDeclarationRecord
            {
                Id = id,
                Text = text
            };

            // Dictionary.Add throws on a duplicate key; GetTextId calls this only for text not yet
            // in the map.
            _idMap.Add(text, id);
            _textMap.Add(id, text);

            // The declaration is written before the record that uses its id, so a reader meets
            // every id before its first use.
            _fileStream.WriteByte((byte) LogRecordType.StringDeclaration);
            record.WriteDelimitedTo(_fileStream);

            return id;
        }

        private int GetNextId()
        {
            return _currentId++;
        }

        protected int GetTextId(string text)
        {
            if (text == null)
            {
                // Null shares the id of the empty string.
                text = "";
            }
            if (_idMap.TryGetValue(text, out var id))
            {
                return id;
            }

            return AddTextDeclaration(text);
        }

        protected int GetDateDelta(long date)
        {
            // For example, with _currentDate 1000 and date 1012 the delta is 12, and the next
            // delta is measured from 1012.
            var delta = (int)(date - _currentDate);
            _currentDate = date;
            return delta;
        }

        private void ArchiveIfNeeded()
        {
            // With ChunkRecordCount 500, the 500th Add rolls the chunk.
            if (CurrentRecordCount >= ChunkRecordCount)
            {
                ArchiveCurentChunk();
            }
        }

        public void ArchiveCurentChunk()
        {
            // The unlocked check skips taking the lock for an empty chunk. It is repeated under
            // the lock because another thread may have archived in between.
            if (CurrentRecordCount == 0)
            {
                return;
            }

            lock (_lockObject)
            {
                if (CurrentRecordCount == 0)
                {
                    return;
                }

                var fileIndex = _currentFileIndex;
                _currentFileIndex++;
                // For example, a chunk starting at 100 with 25 records moves the number to 125.
                // With a sequence file set, the next chunk's header is written with 125.
                _chunkStartSequenceNumber += CurrentRecordCount;
                WriteSequenceNumber(_chunkStartSequenceNumber);
                CurrentRecordCount = 0;
                var filepath = FileSystem.Path.Combine(DirectoryPath, $"{fileIndex}.{FileExtension}");
                // The archive is a gzip of the whole current file, header and declarations
                // included, read from position 0.
                using (var fs = FileSystem.FileStream.Create(filepath, FileMode.OpenOrCreate, FileAccess.Write))
                using (var gs = new GZipStream(fs, CompressionLevel.Optimal))
                {
                    _fileStream.Position = 0;
                    _fileStream.CopyTo(gs);
                    // Closing the gzip stream writes its remaining compressed data before the file
                    // system is synced.
                    gs.Close();
                    FileSystemSyncHandler.SyncFileSystem();
                }

                // The archive is listed only after its file is written. The current file is then
                // removed and recreated with a fresh header, so each archive carries its own
                // string table.
                _archiveFiles = _archiveFiles.Add(new ArchiveInfo(filepath, FileSystem));
                DeleteCurrentLogFile();
                Utilities.SafeDelete(FileSystem, _currentLogPath);
                InitCurrentLogFile();

                // Trimming runs after the new archive is added, so even the newest archive is
                // deleted if it alone exceeds the limit.
                DeleteOldArchivesIfNeeded();
            }
        }

        private void DeleteCurrentLogFile()
        {
            _fileStream.Close();
            if (_chunkStartSequenceNumber != 0)
            {
                WriteSequenceNumber(_chunkStartSequenceNumber);
            }
            Utilities.SafeDelete(FileSystem, _currentLogPath);
        }

        private void DeleteOldArchivesIfNeeded()
        {
            while (_archiveFiles.Count > 0 && ArchivesSizeKb > MaxArchiveSizeKb)
            {
                DeleteOldestArchive();
            }
        }

        public void Add(T message)
        {
            lock (_lockObject)
            {
                // Add may roll the chunk while holding the lock; C# locks are re-entrant, so the
                // nested lock in ArchiveCurentChunk does not block.
                CurrentRecordCount++;
                WriteToStream(message, _fileStream);
                // Flush(true) forces data to disk, and is only available on a real FileStream.
                // Other stream types skip this step.
                if (_fileStream is FileStream fs)
                {
                    fs.Flush(true);
                }
                FileSystemSyncHandler.SyncFileSystem();
                _isCurrentLogFileEmpty = false;
                ArchiveIfNeeded();
            }
        }

        public bool DeleteArchive(string id)
        {
            lock (_lockObject)
            {
                // An unknown id returns false. A known archive is removed from the list before its
                // file is deleted.
                var archive = _archiveFiles.FirstOrDefault(a => a.Id == id);
                if (archive != null)
                {
                    _archiveFiles = _archiveFiles.Remove(archive);
                    Utilities.SafeDelete(FileSystem, archive.FileInfo.FullName);
                    return true;
                }

                return false;
            }
        }

        public void DeleteOldestArchive()
        {
            lock (_lockObject)
            {
                if (_archiveFiles.Count > 0)
                {
                    DeleteArchive(_archiveFiles[0].Id);
                }
            }
        }

        public List<string> GetArchiveIdentifiers()
        {
            lock (_lockObject)
            {
                return _archiveFiles.Select(a => a.Id).ToList();
            }
        }

        public LogArchive<T> GetArchive(string id)
        {
            lock (_lockObject)
            {
                // First throws InvalidOperationException for an unknown id. The whole archive is
                // decompressed into memory before parsing.
                var filepath = _archiveFiles.First(a => a.Id == id).FileInfo.FullName;
                using (var ms = new MemoryStream())
                {
                    using (var fs = FileSystem.FileStream.Create(filepath, FileMode.Open, FileAccess.Read))
                    using (var gs = new GZipStream(fs, CompressionMode.Decompress))
                    {
                        gs.CopyTo(ms);
                    }

                    ms.Position = 0;
                    var records = CreateReader().ReadRecords(ms);
                    return new LogArchive<T>(records);
                }
            }
        }

        public LogArchive<T> GetOldestArchive()
        {
            lock (_lockObject)
            {
                if (_archiveFiles.Count > 0)
                {
                    return GetArchive(_archiveFiles[0].Id);
                }

                // With no archives, the records of the current chunk are returned, and the chunk
                // itself stays in place.
                _fileStream.Position = 0;
                var records = CreateReader().ReadRecords(_fileStream);
                return new LogArchive<T>(records);
            }
        }

        public void Clear()
        {
            lock (_lockObject)
            {
                ArchiveCurentChunk();
                // Deletes archives until their total rounds to 0 KB, then restarts archive
                // numbering at 0.
                while (ArchivesSizeKb > 0)
                {
                    DeleteOldestArchive();
                }

                _currentFileIndex = 0;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                lock (_lockObject)
                {
                    // Only the current file stream is held open; archives are opened per call.
                    _fileStream.Close();
                }
            }
        }

        private void WriteHeader()
        {
            // The pivot is the current UTC time in Unix seconds, and the first record's delta is
            // measured from it.
            var currentTime = Utilities.UtcTime.ToUnixTimeSeconds();
            var header = new HeaderRecord()
            {
                DatePivot = currentTime,
                SequenceNumber = _chunkStartSequenceNumber
            };
            header.WriteDelimitedTo(_fileStream);
            _currentDate = currentTime;
            _isCurrentLogFileEmpty = true;
            // A new header starts a chunk with no records and no declarations, so the counters and
            // string tables are reset.
            CurrentRecordCount = 0;

            _idMap.Clear();
            _textMap.Clear();
            _currentId = 0;
        }

        private void ReadHeader()
        {
            var reader = CreateReader();
            // Reads every record to restore the count, the last date and the string tables.
            var records = reader.ReadRecords(_fileStream, out var errorCount);
            CurrentRecordCount = records.Count;
            _currentDate = reader.Date;
            _currentId = reader.MaxId + 1;
            _idMap = reader.IdMap;
            _textMap = reader.TextMap;

            // If the reader reported errors, the file is replaced by a fresh one and the readable
            // records are written again through Add. Add re-declares their strings and may roll
            // chunks.
            if (errorCount > 0)
            {
                Logger.Info("Current log file has some errors. Trying to recover log records and then file is going to be deleted");
                DeleteCurrentLogFile();
                InitCurrentLogFile();
                foreach (var record in records)
                {
                    Add(record);
                }
            }
        }

        /// <summary>
        /// Implementations may call GetTextId and GetDateDelta, which write declarations to the
        /// current file and update shared state.
        /// </summary>
        protected abstract void WriteToStream(T value, Stream stream);

        protected abstract LogChunkReader<T> CreateReader();
    }
}
