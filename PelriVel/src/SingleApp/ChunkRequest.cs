/*
 * Immutable description of one chunk of a named file: its index, size and a progress value, none
 * of them validated.
 */
namespace PelriVel.SingleApp
{
    public class ChunkRequest
    {
        public string Filename { get; }

        public int Index { get; }

        public int Size { get; }

        public int Progress { get; }

        public ChunkRequest(string filename, int index, int size, int progress)
        {
            Filename = filename;
            Index = index;
            Size = size;
            Progress = progress;
        }
    }
}
