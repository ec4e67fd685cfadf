/*
 * Keeps an in-memory catalogue of the media files and playlist files found under two configured
 * directories, reconciled with persisted info repositories and published as immutable dictionaries
 * keyed by id. Construction creates the directories and runs Reload. Reload rebuilds playlists
 * first, then media, because the media pass needs the playlist entries both to keep referenced ids
 * and to restore ids; it then drops preview images that match no media id. Later changes go
 * through add, update and delete methods that swap a dictionary under its own lock and write the
 * repositories and files. When a deleted item is playing, they ask the core service and steer the
 * media player. Core names are paths relative to a base directory with '/' separators, and ids are
 * derived from them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;
using PelriVel;

namespace MediaLibrary {
    public class MediaLibrary : IMediaLibrary {
        public ICoreService CoreService { get; }
        public IMediaPlayer MediaPlayer { get; }
        public IMediaImageRepository MediaImageRepository { get; }
        public IMediaInfoRepository MediaInfoRepository { get; }
        public IPlaylistInfoRepository PlaylistInfoRepository { get; }
        /// <summary>
        /// Callers enumerate the dictionary snapshot current at the time of the call; a later swap
        /// of _media does not change a sequence already handed out.
        /// </summary>
        public IEnumerable<IMediaItem> Media => _media.Values;
        public IEnumerable<IPlaylistItem> Playlists => _playlists.Values;
        public string MediaPath { get; }
        public string CrmMediaPath { get; }
        public MediaLibraryConfig Config { get; }
        public string PlaylistPath { get; }
        public string CrmPlaylistDirectoryPath { get; }
        /// <summary>
        /// Replaced as a whole, never mutated in place: Reload assigns a freshly built dictionary,
        /// and the add, update and delete paths assign the result of Add, SetItem or Remove.
        /// </summary>
        private ImmutableDictionary<string, IMediaItem> _media;
        private readonly object _mediaLock = new object();
        private ImmutableDictionary<string, IPlaylistItem> _playlists;
        private readonly object _playlistsLock = new object();
        private readonly string _crmPlaylistCoreName;
        private readonly string _crmPlaylistId;

        public MediaLibrary(ICoreService coreService,
                            IMediaImageRepository mediaImageRepository,
                            IMediaInfoRepository mediaInfoRepository,
                            IPlaylistInfoRepository playlistInfoRepository,
                            IMediaPlayer mediaPlayer,
                            MediaLibraryConfig config) {
            Config = config;
            MediaPath = config.MediaPath;
            // The CRM media folder is a subfolder of MediaPath, so every CRM file is also found by
            // the recursive media scan; CreateMediaItemByPath marks it as non-content by its path
            // prefix.
            CrmMediaPath = Path.Combine(MediaPath, config.CrmMediaSubPath);
            CoreService = coreService;
            MediaPlayer = mediaPlayer;
            PlaylistPath = config.PlaylistPath;
            MediaInfoRepository = mediaInfoRepository;
            MediaImageRepository = mediaImageRepository;
            PlaylistInfoRepository = playlistInfoRepository;

            _media = ImmutableDictionary<string, IMediaItem>.Empty;
            _playlists = ImmutableDictionary<string, IPlaylistItem>.Empty;

            // Only the directory part of the configured core name is used. For example,
            // "crm/main.txt" gives PlaylistPath/crm. A name with no directory part yields an empty
            // string, so the result equals PlaylistPath, which IsUserPlaylist treats as a separate
            // case.
            CrmPlaylistDirectoryPath = Path.Combine(PlaylistPath, Path.GetDirectoryName(config.CrmPlaylistCoreName));

            // CRM playlist by default
            _crmPlaylistCoreName = GetPlaylistName(config.CrmPlaylistCoreName);
            // For a core name like "crm/main.txt" the id is "crm-main" (extension dropped, '/'
            // replaced by '-'). GetPlaylistCoreName maps this id back to the configured core name
            // instead of id + ".txt".
            _crmPlaylistId = GenerateIdFromCoreName(_crmPlaylistCoreName);

            // Directories must exist before Reload, because both reload passes enumerate files
            // under MediaPath and PlaylistPath recursively.
            CreateDirectories();

            Reload();
        }

        /// <summary>
        /// The CRM playlist directory is created before PlaylistPath, which also creates
        /// PlaylistPath when the CRM directory lies inside it.
        /// </summary>
        private void CreateDirectories() {
            Utilities.CreateDirectory(CrmPlaylistDirectoryPath);
            Utilities.CreateDirectory(PlaylistPath);
            Utilities.CreateDirectory(MediaPath);
            Utilities.CreateDirectory(CrmMediaPath);
        }

        /// <summary>
        /// The order matters: ReloadMedia reads _playlists to decide which stale infos to keep, and
        /// the clean-up reads the rebuilt _media keys.
        /// </summary>
        public void Reload() {
            ReloadPlaylists();
            ReloadMedia();
            // Удаление ненужных превьюшек
            CleanUpMediaImageRepository();
        }

        /// <summary>
        /// Every image whose id matches no current media id is removed. Ids are taken out of the
        /// set as they match, so a second image carrying an already matched id is also queued for
        /// removal.
        /// </summary>
        private void CleanUpMediaImageRepository() {
            // Copied from the _media snapshot current after ReloadMedia; media added later are not
            // considered here.
            HashSet<string> mediaIdsWithoutImage = new HashSet<string>(_media.Keys);
            List<string> removedIds = new List<string>();
            foreach (MediaImage mediaImage in MediaImageRepository.GetAll()) {
                if (mediaIdsWithoutImage.Contains(mediaImage.Id)) {
                    mediaIdsWithoutImage.Remove(mediaImage.Id);
                } else {
                    removedIds.Add(mediaImage.Id);
                }
            }
            // Removal happens after the enumeration finishes, so the repository is not modified
            // while GetAll is being iterated.
            foreach (string imageId in removedIds) {
                MediaImageRepository.Remove(imageId);
            }
            if (removedIds.Count > 0) {
                MediaInfoRepository.Shrink();
            }
        }

        /// <summary>
        /// Rebuilds the media set from the info repository and a recursive scan of MediaPath.
        /// allMediaPaths starts as every file on disk; each path matched by a kept info is removed,
        /// so what remains afterwards are new files that have no info yet. Any exception is logged,
        /// and _media then keeps its previous value.
        /// </summary>
        private void ReloadMedia() {
            try {
                Dictionary<string, IMediaItem> newMedia = new Dictionary<string, IMediaItem>();

                HashSet<string> allMediaPaths = new HashSet<string>(Directory.EnumerateFiles(MediaPath, "*", SearchOption.AllDirectories));
                // Media ids referenced by any playlist entry; their infos survive even when the
                // file is gone.
                HashSet<string> playlistMediaIds = new HashSet<string>(_playlists.Values.SelectMany((IPlaylistItem p) => p.Playlist.Entries).Select((PlaylistEntry p) => p.MediaId));

                List<string> discardInfosIds = new List<string>();
                foreach (var info in MediaInfoRepository.GetAll()) {
                    var alreadyExist = allMediaPaths.Contains(info.Path);
                    // The info is dropped when its file is not on disk and no playlist references
                    // its id.
                    if (!playlistMediaIds.Contains(info.Id) && !alreadyExist) {
                        discardInfosIds.Add(info.Id);
                        continue;
                    }

                    // The file is missing but a playlist still references it: the item is kept and
                    // stored with a size of 0 KB.
                    if (info.Exists && !alreadyExist) {
                        var updatedInfo = info.With(newSizeKb: 0);
                        MediaInfoRepository.Add(updatedInfo);
                        AddMediaItemToNewMedia(newMedia, updatedInfo);
                    } else {
                        // This branch runs when the file is on disk or the info reports it does
                        // not exist. Infos with Exists false add no item, and their path stays in
                        // allMediaPaths, so a file at that path is rebuilt from scratch by the
                        // loop below.
                        if (info.Exists) {
                            {
                                // An empty codec or a zero length marks an info whose earlier
                                // probe failed (GetMediaInfo returns ("", zero) on failure), so
                                // the file is probed again and the info is rewritten.
                                if (string.IsNullOrEmpty(info.Codec) || info.Length == TimeSpan.Zero) {
                                    Logger.Debug("Update media codec and length: " + info.Path);
                                    (string itemCodec, TimeSpan length) = GetMediaInfo(info.Path);
                                    var probedInfo = info.With(newLength: length, newCodec: itemCodec);
                                    MediaInfoRepository.Add(probedInfo);
                                    AddMediaItemToNewMedia(newMedia, probedInfo);
                                    allMediaPaths.Remove(probedInfo.Path);
                                    continue;
                                }
                            }
                            AddMediaItemToNewMedia(newMedia, info);
                            allMediaPaths.Remove(info.Path);
                        }
                    }
                }

                // Files with no matching info get a new item; CreateMediaItemByPath derives the
                // id, probes the file, hashes it and stores the info in the repository.
                foreach (string path in allMediaPaths) {
                    // The arguments carry only the path and an empty string, so the id is restored
                    // from a playlist entry or generated from the core name.
                    var addMediaItemArgs = new AddMediaItemArgs(path, "");
                    var item = CreateMediaItemByPath(addMediaItemArgs);
                    AddMediaItemToNewMedia(newMedia, item);
                }

                // Removal is deferred until after the GetAll loop, so the repository is not
                // changed while it is being enumerated.
                foreach (string id in discardInfosIds) {
                    MediaInfoRepository.Remove(id);
                }

                if (discardInfosIds.Count > 0) {
                    MediaInfoRepository.Shrink();
                }

                _media = newMedia.ToImmutableDictionary();

                Logger.Info($"Media Library load: found {_media.Count} files");
            } catch (Exception e) {
                Logger.Warn(e);
            }
        }

        /// <summary>
        /// The first item stored for an id wins. A later item with the same id, such as a scanned
        /// file whose generated id matches an info already added, is ignored.
        /// </summary>
        internal static void AddMediaItemToNewMedia(Dictionary<string, IMediaItem> newMedia, IMediaItem item) {
            if (!newMedia.TryGetValue(item.Id, out _)) {
                newMedia[item.Id] = item;
            }
        }

        /// <summary>
        /// Rebuilds the playlist set the same way as ReloadMedia: repository infos whose file reads
        /// successfully are kept and their paths struck from the disk list. Infos that fail to read
        /// are discarded, and every remaining file becomes a new playlist item.
        /// </summary>
        private void ReloadPlaylists() {
            try {
                Dictionary<string, IPlaylistItem> newPlaylists = new Dictionary<string, IPlaylistItem>();

                HashSet<string> currPlaylistsPaths = new HashSet<string>(Directory.EnumerateFiles(PlaylistPath, "*", SearchOption.AllDirectories));
                List<string> discardIds = new List<string>();
                foreach (var info in PlaylistInfoRepository.GetAll()) {
                    IPlaylistItem playlist = CreatePlaylistItem(info);
                    if (playlist == null) {
                        discardIds.Add(info.Id);
                    } else {
                        // Keyed by the id stored in the info. A duplicate id overwrites the
                        // earlier entry, unlike the media pass, where the first item wins.
                        newPlaylists[playlist.Info.Id] = playlist;
                        currPlaylistsPaths.Remove(info.Path);
                    }
                }

                foreach (var addedPath in currPlaylistsPaths) {
                    // CreatePlaylistItemByPath never returns null; an unreadable file still gives
                    // an item with an empty playlist.
                    var playlistItem = CreatePlaylistItemByPath(addedPath);
                    newPlaylists[playlistItem.Info.Id] = playlistItem;
                }

                foreach (var id in discardIds) {
                    PlaylistInfoRepository.Remove(id);
                }

                if (discardIds.Count > 0) {
                    PlaylistInfoRepository.Shrink();
                }

                _playlists = newPlaylists.ToImmutableDictionary();

                Logger.Info($"Playlists load: found {_playlists.Count} files");
            } catch (Exception e) {
                Logger.Warn(e);
            }
        }

        /// <summary>
        /// Registers a media item that has an empty path and the core name id + ".mp4". It is added
        /// to the in-memory set and stored in the repository through UpdateMediaItem.
        /// </summary>
        public IMediaItem CreateEmptyMediaItem(string name, string id) {
            var mediaItemCoreName = GetMediaItemCoreName(id);
            MediaItem mediaItem = new MediaItem("", true, name, mediaItemCoreName, id, 0, null, "");
            UpdateMediaItem(mediaItem);
            return mediaItem;
        }

        private IMediaItem CreateMediaItemByPath(AddMediaItemArgs args) {
            var path = args.Path;
            var id = args.Id;
            var name = args.Name;
            var hash = args.Hash;
            var additionalInfo = args.AdditionalInfo;
            // Files under CrmMediaPath are non-content media. The test is an ordinal prefix match
            // on the raw path string.
            bool isContentMedia = !path.StartsWith(CrmMediaPath, StringComparison.Ordinal);

            // The core name is the path relative to MediaPath. For a file outside MediaPath it is
            // the full path.
            string coreName = GetMediaItemName(path);
            // If id is null or empty, generate from core name (all / -> -). If any playlist element has the same coreName, take its id
            if (string.IsNullOrEmpty(id)) {
                if (TryToGetIdFromPlaylists(coreName, out var mediaId)) {
                    // When a matching entry exists but its MediaId is null, a generated id is used
                    // instead.
                    id = mediaId ?? GenerateIdFromCoreName(coreName);
                } else {
                    id = GenerateIdFromCoreName(coreName);
                }
            }

            if (string.IsNullOrEmpty(name)) {
                name = Path.GetFileNameWithoutExtension(path);
            }
            // The size is rounded up to whole kilobytes: 1 byte gives 1, 1024 bytes give 1, and
            // 1025 bytes give 2.
            var size = (int)((new FileInfo(path).Length + 1023) / 1024);
            var existingItem = MediaInfoRepository.Get(id);

            // A stored info with the same id, size and name is reused as is, which skips probing
            // and hashing; the repository is not written in that case.
            if (existingItem != null
             && existingItem.SizeKb == size
             && existingItem.Name == name) return existingItem;

            (string itemCodec, TimeSpan length) = GetMediaInfo(path);
            // A hash supplied in the arguments is trusted; otherwise the file content is hashed.
            if (string.IsNullOrEmpty(hash)) {
                hash = ComputeHash(path);
            }

            MediaItem item = new MediaItem(path, isContentMedia, name, coreName, id, hash, itemCodec, size, false, length, additionalInfo);
            MediaInfoRepository.Add(item);
            return item;
        }

        private bool TryToGetIdFromPlaylists(string coreName, out string mediaId) {
            // The first entry across all playlists whose core name matches exactly supplies the
            // id. This keeps the id of a re-added file the same as the one that playlists already
            // reference.
            var mediaRecord = _playlists.SelectMany(kvp => kvp.Value.Playlist.Entries).FirstOrDefault(e => e.CoreName == coreName);
            if (mediaRecord == null) {
                mediaId = null;
                return false;
            } else {
                Logger.Debug("Restore " + coreName + " media id from playlist: " + mediaRecord.MediaId);
                mediaId = mediaRecord.MediaId;
                return true;
            }
        }

        internal static bool IsAsciiLetterDigitOrHyphen(char c) => char.IsLetterOrDigit(c) || c == '-';

        /// <summary>
        /// Builds an id from a core name. For example, "videos/intro.mp4" loses the ".mp4" and
        /// becomes "videos-intro", which passes the character check and is returned. "my clip.mp4"
        /// gives "my clip", whose space fails the check, so the MD5 of that text is returned in
        /// hex.
        /// </summary>
        private static string GenerateIdFromCoreName(string coreName) {
            var ext = Path.GetExtension(coreName);
            var idCandidate = coreName.Substring(0, coreName.Length - ext.Length).Replace('/', '-');
            // All is true for an empty candidate, so a core name that is only an extension yields
            // an empty id.
            if (idCandidate.All(IsAsciiLetterDigitOrHyphen)) return idCandidate;
            var idCandidateBytes = Utilities.ComputeMd5Hash(idCandidate);
            return Utilities.GetHexHash(idCandidateBytes);
        }

        /// <summary>
        /// Registers a playlist file that has no repository info. The id is generated from the core
        /// name unless the file's first entry carries a PlaylistId.
        /// </summary>
        private IPlaylistItem CreatePlaylistItemByPath(string path) {
            var coreName = GetPlaylistName(path);
            var id = GenerateIdFromCoreName(coreName);

            try {
                var playlist = Playlist.ReadFromFile(path, true);
                // A PlaylistId on the first entry overrides the generated id, and the file is
                // rewritten with the playlist's ToString output.
                var rewriteId = playlist.Entries.ElementAtOrDefault(0)?.PlaylistId;
                if (rewriteId != null) {
                    id = rewriteId;
                    Utilities.Save(path, playlist.ToString());
                }

                var info = new PlaylistInfo(path, coreName, coreName, id);
                PlaylistInfoRepository.Add(info);
                return new PlaylistItem(playlist, info);
            } catch (Exception e) {
                Logger.Info("Can't parse playlist from " + path, e);
                var info = new PlaylistInfo(path, coreName, coreName, id);
                return new PlaylistItem(Playlist.Empty, info);
            }
        }

        /// <summary>
        /// Returns null when the file cannot be read, and ReloadPlaylists then discards the info;
        /// the exception is only logged at debug level.
        /// </summary>
        private static IPlaylistItem CreatePlaylistItem(PlaylistInfo info) {
            try {
                return new PlaylistItem(Playlist.ReadFromFile(info.Path, true), info);
            } catch (Exception e) {
                Logger.Debug("Can't parse playlist from " + info.Path, e);
                return null;
            }
        }

        private string GetMediaItemName(string itemPath) {
            return GetItemName(itemPath, MediaPath);
        }

        private string GetPlaylistName(string path) {
            return GetItemName(path, PlaylistPath);
        }

        public string GetMediaItemPath(string coreName) => GetItemPath(coreName, MediaPath);

        private string GetPlaylistPath(string coreName) => GetItemPath(coreName, PlaylistPath);

        /// <summary>
        /// Media ids map to core names with a fixed ".mp4" suffix, whatever the file's real
        /// extension.
        /// </summary>
        public string GetMediaItemCoreName(string id) => id + ".mp4";

        public string GetPlaylistCoreName(string id) {
            // if id is CRM playlist id
            return id == _crmPlaylistId ? _crmPlaylistCoreName : id + ".txt";
        }

        /// <summary>
        /// A path under baseDirectory is made relative through Utilities.GetRelativePath; any other
        /// path is kept whole. On Windows, backslashes become '/', so core names use '/' on every
        /// platform.
        /// </summary>
        private static string GetItemName(string path, string baseDirectory) {
            string result = path;
            // An ordinal prefix test: a sibling directory whose name starts with the same text
            // also passes.
            if (path.StartsWith(baseDirectory, StringComparison.Ordinal)) {
                result = Utilities.GetRelativePath(path, baseDirectory);
            }

            if (Environment.OSVersion.Platform == PlatformID.Win32NT) {
                result = result.Replace('\\', '/');
            }

            return result;
        }

        /// <summary>
        /// The inverse of GetItemName for relative core names: on Windows '/' is turned back into
        /// '\' before the name is combined with the base directory.
        /// </summary>
        private static string GetItemPath(string coreName, string baseDirectory) {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT) {
                coreName = coreName.Replace('/', '\\');
            }
            var mediaItemPath = Path.Combine(baseDirectory, coreName);
            return mediaItemPath;
        }

        /// <summary>
        /// Deletes media items from the set, the repository and the disk. The playing entity is
        /// read before anything is removed. A playing video that is deleted is replaced by default
        /// media. A playing playlist that contains a deleted item is restarted from entry 0
        /// afterwards.
        /// </summary>
        public async Task Delete(IReadOnlyCollection<IMediaItem> mediaItems) {
            // An empty collection returns before the core service is queried, and Shrink is not
            // called.
            if (mediaItems.Count == 0) return;
            Logger.Debug($"Delete {mediaItems.Count} items");
            bool restartPlaylist = false;
            PlayingEntity playingEntity = await GetPlayingEntity().ConfigureAwait(false);
            if (playingEntity.EntityType == PlayingEntityType.Video) {
                if (mediaItems.Any(item => item.Id == playingEntity.Id)) {
                    await ShowDefaultMediaOnDelete().ConfigureAwait(false);
                }
            } else if (playingEntity.EntityType == PlayingEntityType.Playlist) {
                var playlist = GetPlaylist(playingEntity.Id);
                if (playlist != null) {
                    // Only the playlist as it is known now is checked; entries are compared by
                    // media id.
                    var playlistEntries = new HashSet<string>(playlist.Playlist.Entries.Select(e => e.MediaId));
                    if (mediaItems.Any(m => playlistEntries.Contains(m.Id))) {
                        restartPlaylist = true;
                    }
                }
            }
            foreach (IMediaItem item in mediaItems) {
                // The lock object is a fixed field, so every change to the media set takes the
                // same lock.
                lock (_mediaLock) {
                    _media = _media.Remove(item.Id);
                }
                MediaInfoRepository.Remove(item.Id);
                // The file is deleted after the item leaves the set and the repository.
                Utilities.SafeDelete(item.Path);
            }
            if (restartPlaylist) {
                // The playlist is looked up again after deletion, and playback restarts at index 0
                // rather than resuming.
                var playlist = GetPlaylist(playingEntity.Id);
                if (playlist != null) {
                    await MediaPlayer.PlayPlaylist(playlist, 0).ConfigureAwait(false);
                }
            }
            // Runs once after all removals, not once per item.
            MediaInfoRepository.Shrink();
        }

        private async Task ShowDefaultMediaOnDelete() {
            // A paused player is told to play first, then switched to the default media.
            if (MediaPlayer.PlayerMode == PlayerMode.Pause) {
                await MediaPlayer.SendPlayerCommand(PlayerCommand.Play).ConfigureAwait(false);
            }
            // Called both when a playing video is deleted and when a playing playlist is deleted.
            MediaPlayer.PlayDefaultServiceMedia();
        }

        /// <summary>
        /// Removes all given playlists from the set in one swap, then deletes each file. If one of
        /// them is playing, the player is switched to default media before that file is deleted.
        /// Repository infos are left in place.
        /// </summary>
        public async Task Delete(IReadOnlyCollection<IPlaylistItem> playlists) {
            PlayingEntity playingEntity = await GetPlayingEntity().ConfigureAwait(false);
            lock (_playlistsLock) {
                // RemoveRange ignores ids that are not in the set.
                _playlists = _playlists.RemoveRange(playlists.Select(p => p.Info.Id));
            }
            foreach (IPlaylistItem playlist in playlists) {
                if (playingEntity.EntityType == PlayingEntityType.Playlist && playingEntity.Id == playlist.Info.Id) {
                    await ShowDefaultMediaOnDelete().ConfigureAwait(false);
                }
                Utilities.SafeDelete(playlist.Info.Path);
            }
        }

        /// <summary>
        /// Wipes both directory trees and all three repositories, then rebuilds empty sets. Default
        /// media is started before the directories are deleted. The first exception aborts the
        /// remaining steps and is only logged.
        /// </summary>
        public void ClearAll() {
            try {
                MediaPlayer.PlayDefaultServiceMedia();

                Directory.Delete(PlaylistPath, true);
                Directory.Delete(MediaPath, true);

                // The directories are recreated before Reload, which enumerates them.
                CreateDirectories();

                MediaInfoRepository.Clear();
                PlaylistInfoRepository.Clear();
                MediaImageRepository.Clear();

                Reload();
            } catch (Exception e) {
                Logger.Warn(e, "Media library clean all error");
            }
        }

        /// <summary>
        /// Adds a file that already sits at the given path. A missing file throws. A zero-length
        /// file is deleted and then throws. Otherwise the item is built, stored in the set and the
        /// repository, and its core name is sent to the core database.
        /// </summary>
        public async Task<IMediaItem> AddMediaItem(AddMediaItemArgs args) {
            var mediaPath = args.Path;
            Logger.Debug("Add media: " + mediaPath);
            if (!File.Exists(mediaPath)) {
                throw new Exception("Can't add file " + mediaPath + " to media library because it doesn't exist");
            }

            var fi = new FileInfo(mediaPath);
            if (fi.Length == 0) {
                Utilities.SafeDelete(mediaPath);
                throw new Exception("Can't add file " + mediaPath + " to media library because it's empty");
            }

            // An id given in the arguments is used; otherwise the id is restored from playlists or
            // generated from the core name.
            var newMediaItem = CreateMediaItemByPath(args);

            UpdateMediaItem(newMediaItem);

            await CoreService.AddMediaToCoreDatabase(newMediaItem.CoreName).ConfigureAwait(false);
            return newMediaItem;
        }

        /// <summary>
        /// Inserts or replaces by id. The repository write happens inside the lock, so the set and
        /// the repository are updated in the same order by concurrent callers.
        /// </summary>
        private void UpdateMediaItem(IMediaItem newValue) {
            lock (_mediaLock) {
                if (_media.ContainsKey(newValue.Id)) {
                    _media = _media.SetItem(newValue.Id, newValue);
                } else {
                    _media = _media.Add(newValue.Id, newValue);
                }
                MediaInfoRepository.Add(newValue);
            }
        }

        /// <summary>
        /// Without an id this returns the default CRM playlist; with an id it is a plain lookup.
        /// </summary>
        public IPlaylistItem GetCrmPlaylist(string id = null) => GetPlaylist(id ?? _crmPlaylistId);
        /// <summary>
        /// Without an id the configured CRM core name and id are used. With an id the core name
        /// becomes CrmMediaSubPath/id.txt under PlaylistPath; for example, with subpath "crm" and
        /// id "p1" this is "crm/p1.txt". The id also serves as the name.
        /// </summary>
        public IPlaylistItem AddCrmPlaylist(IPlaylist playlist, string id = null) {
            var crmPlaylistCoreName = _crmPlaylistCoreName;
            if (id == null) {
                id = _crmPlaylistId;
            } else {
                crmPlaylistCoreName = $"{Config.CrmMediaSubPath}/{id}.txt";
            }
            return AddPlaylist(id, crmPlaylistCoreName, id, playlist);
        }

        /// <summary>
        /// The core name is id + ".txt", or the configured CRM core name when the id is the CRM id.
        /// </summary>
        public IPlaylistItem AddPlaylist(string name, string id, IPlaylist playlist) => AddPlaylist(name, GetPlaylistCoreName(id), id, playlist);

        /// <summary>
        /// Stores a playlist by id: repository info, in-memory set, then the file. If the stored
        /// playlist equals the new one and the name is unchanged, the old item is returned and
        /// nothing is written.
        /// </summary>
        private IPlaylistItem AddPlaylist(string name, string coreName, string id, IPlaylist playlist) {
            IPlaylistItem oldVersion = GetPlaylist(id);
            if (oldVersion != null && playlist.Equals(oldVersion.Playlist) && oldVersion.Info.Name == name) {
                return oldVersion;
            }

            var playlistPath = GetPlaylistPath(coreName);
            var playlistInfo = new PlaylistInfo(playlistPath, name, coreName, id);
            var item = new PlaylistItem(playlist, playlistInfo);
            PlaylistInfoRepository.Add(playlistInfo);
            lock (_playlistsLock) {
                if (_playlists.ContainsKey(id)) {
                    _playlists = _playlists.SetItem(id, item);
                } else {
                    _playlists = _playlists.Add(id, item);
                }
            }
            // The file is written outside the lock, after the set already holds the new item.
            Utilities.Save(playlistPath, playlist.ToString());
            return item;
        }

        public async Task<PlayingEntity> GetPlayingEntity() {
            CorePlayingEntity playingEntity = await CoreService.GetPlayingEntity().ConfigureAwait(false);
            return ConvertPlayingEntity(playingEntity);
        }

        /// <summary>
        /// The end time is the core's start time plus the library's length for the playing media.
        /// An unknown media id gives a zero length, so the end time equals the start time. A null
        /// core result or a missing media id throws.
        /// </summary>
        public async Task<ExtendedPlayingEntity> GetExtendedPlayingEntity() {
            ExtendedCorePlayingEntity corePlayingEntity = await CoreService.GetExtendedPlayingEntity().ConfigureAwait(false);
            if (corePlayingEntity == null) {
                throw new Exception("Can't get extended playing entity from core");
            }
            PlayingEntity playingEntity = ConvertPlayingEntity(corePlayingEntity);
            if (playingEntity.MediaId == null) {
                throw new Exception("Can't find media ID in extended playing entity");
            }
            var mediaLength = GetMediaItem(playingEntity.MediaId)?.Length ?? TimeSpan.Zero;
            DateTimeOffset mediaEndPlayTime = corePlayingEntity.MediaStartPlayTime + mediaLength;
            return new ExtendedPlayingEntity(playingEntity.EntityType,
                                             playingEntity.Id,
                                             playingEntity.MediaKind,
                                             playingEntity.MediaId,
                                             corePlayingEntity.MediaStartPlayTime,
                                             mediaEndPlayTime,
                                             mediaLength);
        }

        /// <summary>
        /// For a video, both the entity id and the media id are the library id whose core name
        /// equals the core's media name, or "" when none does. For a playlist, the playlist is
        /// matched by core name and the media is resolved through FindMediaId. Any other entity
        /// type throws.
        /// </summary>
        private PlayingEntity ConvertPlayingEntity(CorePlayingEntity playingEntity) {
            if (playingEntity.EntityType == PlayingEntityType.Video) {
                string mediaId = GetMediaIdFromCore(playingEntity);
                return new PlayingEntity(playingEntity.EntityType, mediaId, MediaPlayer.CurrentMediaKind, mediaId);
            }

            if (playingEntity.EntityType == PlayingEntityType.Playlist) {
                var playlistId = GetPlaylistIdFromCore(playingEntity, out var playlist);
                var mediaId = FindMediaId(playingEntity.MediaName, playlist);
                return new PlayingEntity(playingEntity.EntityType, playlistId, MediaPlayer.CurrentMediaKind, mediaId);
            }

            throw new ArgumentOutOfRangeException($"Unknown {nameof(PlayingEntityType)} value: {playingEntity.EntityType}");
        }

        /// <summary>
        /// Matches by suffix, because the core's media name can be shorter than a stored core name.
        /// For example, "a.mp4" matches the entry "crm/a.mp4". The first matching entry with a
        /// non-empty MediaId wins.
        /// </summary>
        private string FindMediaId(string mediaName, IPlaylistItem playlist) {
            if (string.IsNullOrEmpty(mediaName) || playlist == null) {
                return null;
            }

            PlaylistEntry entry = playlist.Playlist.Entries.FirstOrDefault(e => e.CoreName.EndsWith(mediaName, StringComparison.Ordinal));
            if (!string.IsNullOrEmpty(entry?.MediaId)) {
                return entry.MediaId;
            }

            // The library-wide search below runs only while the player's current media kind is the
            // default value; otherwise the result stays null.
            if (MediaPlayer.CurrentMediaKind != default) {
                return null;
            }

            if (entry == null) {
                Logger.Warn("Can't find " + mediaName + " media in the current playlist: " + playlist.Info.CoreName);
            }

            // The fallback takes the first library item whose core name ends with the name, even
            // when the playlist had no such entry.
            var media = Media.FirstOrDefault(m => m.CoreName.EndsWith(mediaName, StringComparison.Ordinal));
            if (media == null) {
                Logger.Warn("Can't find " + mediaName + " media in media library");
            }
            return media?.Id;
        }

        private string GetMediaIdFromCore(CorePlayingEntity playingEntity) {
            return Media.FirstOrDefault(m => m.CoreName == playingEntity.MediaName)?.Id ?? "";
        }

        /// <summary>
        /// Returns "" and a null playlist when no playlist's core name matches the core's playlist
        /// name.
        /// </summary>
        private string GetPlaylistIdFromCore(CorePlayingEntity playingEntity, out IPlaylistItem playlist) {
            playlist = Playlists.FirstOrDefault(p => p.Info.CoreName == playingEntity.PlaylistName);
            return playlist != null ? playlist.Info.Id : "";
        }

        /// <summary>
        /// On Windows no probe runs, and the fixed pair ("-", one second) is returned. That pair
        /// never triggers the reprobe check in ReloadMedia. Elsewhere the codec is the first
        /// stream's PixelFormat, and any failure returns ("", zero).
        /// </summary>
        public static (string codec, TimeSpan length) GetMediaInfo(string path) {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT) {
                return ("-", TimeSpan.FromSeconds(1));
            }

            try {
                var mi = new FFmpegMediaInfo(path);
                return (mi.Streams[0].PixelFormat, mi.Duration);
            } catch (Exception e) {
                Logger.Info("Can't get media info: " + e.Message);
                return ("", TimeSpan.Zero);
            }
        }

        /// <summary>
        /// Returns the hex MD5 of the file contents, or "" for a missing file.
        /// </summary>
        public static string ComputeHash(string path) {
            if (!File.Exists(path)) {
                // Empty playlist case
                return "";
            }
            using (var file = new FileStream(path, FileMode.Open, FileAccess.Read)) {
                var hash = Utilities.ComputeMd5Hash(file);
                return Utilities.GetHexHash(hash);
            }
        }

        public IMediaItem GetMediaItem(string id) => _media.GetValueOrDefault(id);

        public IPlaylistItem GetPlaylist(string id) => _playlists.GetValueOrDefault(id);

        /// <summary>
        /// Replays, from entry 0, the playlist the core reports. The optional time is passed to the
        /// player. An unknown playlist name yields id "", which matches nothing, so default media
        /// plays instead.
        /// </summary>
        public async Task RestorePreviousPlaylist(DateTimeOffset? time = default) {
            CorePlayingEntity playingEntity = await CoreService.GetPlayingEntity().ConfigureAwait(false);
            string id = GetPlaylistIdFromCore(playingEntity, out _);
            IPlaylistItem playlist = GetPlaylist(id);
            if (playlist == null) {
                MediaPlayer.PlayDefaultServiceMedia();
                return;
            }
            await MediaPlayer.PlayPlaylist(playlist, 0, time).ConfigureAwait(false);
        }

        /// <summary>
        /// Both arguments must be non-null. A copy with the new text replaces the item in the set
        /// and the repository.
        /// </summary>
        public void UpdateAdditionalInfo(IMediaItem media, string additionalInfo) {
            if (media is null) throw new NullReferenceException(nameof(media));
            if (additionalInfo is null) throw new NullReferenceException(nameof(additionalInfo));

            var updatedMedia = media.With(newAdditionalInfo: additionalInfo);
            UpdateMediaItem(updatedMedia);
        }

        /// <summary>
        /// When the CRM playlists have their own directory, a user playlist is any file outside it.
        /// When that directory equals PlaylistPath, which happens when the configured CRM core name
        /// has no directory part, only the single CRM playlist is excluded.
        /// </summary>
        public bool IsUserPlaylist(string playlistPath) {
            return PlaylistPath != CrmPlaylistDirectoryPath
                ? !playlistPath.StartsWith(CrmPlaylistDirectoryPath, StringComparison.Ordinal)
                : GetPlaylistName(playlistPath) != _crmPlaylistCoreName;
        }

        /// <summary>
        /// The comparison itself is delegated to MediaUtils.AreSame, using the entity the core
        /// reports as playing.
        /// </summary>
        public async Task<bool> IsPlaying(PlaylistInfo playlistInfo) {
            PlayingEntity playingEntity = await GetPlayingEntity().ConfigureAwait(false);
            return MediaUtils.AreSame(playlistInfo, playingEntity);
        }
    }
}
