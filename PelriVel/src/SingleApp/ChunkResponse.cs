/*
 * Immutable reply for one chunk of a file, carrying the chunk index, a hash and a canceled flag;
 * Filename may be null.
 */
using System;

using JetBrains.Annotations;

namespace PelriVel.SingleApp
{
    public class ChunkResponse
    {
        [CanBeNull]
        public string Filename { get; }

        public int Index { get; }

        public bool Canceled { get; }

        public string Hash { get; }

        public ChunkResponse(string filename, int index, string hash, bool canceled)
        {
            Filename = filename;
            Index = index;
            Hash = hash;
            Canceled = canceled;
        }
    }
}
