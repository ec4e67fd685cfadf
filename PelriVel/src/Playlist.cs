/*
 * Models an ordered list of playlist entries and maps positions between it and a Core playlist in
 * which each entry takes RepeatCount slots. Parsing splits text on newlines and hands each line to
 * PlaylistEntry.Parse, and ToString writes one line per entry. AppToCoreIndex and CoreToAppIndex
 * work in opposite directions over the running sum of repeat counts, and both wrap indices that
 * run past the end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Equals;
using JetBrains.Annotations;

namespace PelriVel
{
    [PublicAPI]
    [Equals(DoNotAddEqualityOperators = true)]
    public class Playlist : IPlaylist
    {
        public IReadOnlyList<PlaylistEntry> Entries { get; }
        
        public static readonly IPlaylist Empty = new Playlist();
        
        public Playlist([JetBrains.Annotations.NotNull] IEnumerable<PlaylistEntry> entries)
        {
            // ToList copies the sequence, so a lazy source such as the Select in Parse runs once
            // here, and any parse exception comes out of this constructor.
            Entries = entries.ToList();
        }

        public Playlist() : this(Array.Empty<PlaylistEntry>())
        {
        }

        public static Playlist Parse(string text, bool validateMediaId = false)
        {
            if (text is null)
            {
                throw new ArgumentNullException(nameof(text));
            }

            // Blank lines are dropped; a trailing carriage return stays on the line, and
            // PlaylistEntry.Parse trims it away.
            var entries = text.Split(new[] {'\n'}, StringSplitOptions.RemoveEmptyEntries)
                .Select(s => PlaylistEntry.Parse(s, validateMediaId));
            return new Playlist(entries);
        }

        public static Playlist ReadFromFile(string path, bool validateMediaId = false)
        {
            var text = File.ReadAllText(path);
            return Parse(text, validateMediaId);
        }

        public static Playlist Concat(params IPlaylist[] playlists)
        {
            var entries = playlists.SelectMany(p => p.Entries);
            return new Playlist(entries);
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            foreach (var entry in Entries)
            {
                sb.AppendLine(entry.ToString());
            }
            return sb.ToString();
        }
        
        /// <summary>
        /// Определяет какой индекс в Core-плейлисте соответствует данному индексу в данном плейлисте.
        /// Другими словами, сопоставляет элемент данного плейлиста и низлежащего Core-плейлиста.
        /// </summary>
        /// <param name="appPlaylistIndex">Индекс в данном плейлисте</param>
        /// <returns>Индекс в Core-плейлисте</returns>
        public int AppToCoreIndex(int appPlaylistIndex)
        {
            if (appPlaylistIndex == 0)
            {
                return 0;
            }
            // An index at or past the end wraps around, e.g. with repeat counts 2, 3, 1 index 4
            // becomes 1.
            if (appPlaylistIndex >= Entries.Count)
            {
                appPlaylistIndex %= Entries.Count;
            }
            
            var coreIndex = 0;
            
            // The core index is the total of the repeat counts before the entry: for counts 2, 3,
            // 1, index 2 gives 2 + 3 = 5.
            for (var i = 0; i < appPlaylistIndex; i++)
            {
                coreIndex += Entries[i].RepeatCount;
            }

            return coreIndex;
        }
        
        /// <summary>
        /// Определяет какой индекс в данном плейлисте должен быть активен когда в Core-плейлисте индекс равен данному.
        /// Другими словами, сопоставляет элемент данного плейлиста и низлежащего Core-плейлиста.
        /// </summary>
        /// <param name="corePlaylistIndex">Индекс в Core-плейлисте</param>
        /// <returns>Индекс в данном плейлисте</returns>
        public int CoreToAppIndex(int corePlaylistIndex)
        {
            var coreCount = Entries.Sum(e => e.RepeatCount);
            if (corePlaylistIndex >= coreCount)
            {
                corePlaylistIndex %= coreCount;
            }
            
            var coreIndex = 0;
            for (var i = 0; i < Entries.Count; i++)
            {
                coreIndex += Entries[i].RepeatCount;
                // The first entry whose running total exceeds the index owns it: counts 2, 3, 1
                // and core index 4 give totals 2 then 5, so entry 1.
                if (coreIndex > corePlaylistIndex)
                {
                    return i;
                }
            }
            // Reached only when no running total passes the index.
            return Entries.Count - 1;
        }
    }
}
