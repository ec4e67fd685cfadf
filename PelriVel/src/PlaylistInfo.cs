/*
 * Plain holder for a playlist's path, id, name and core name. The four-argument constructor turns
 * null arguments into empty strings, and the parameterless one leaves all four empty.
 */
using Equals;
using JetBrains.Annotations;

namespace PelriVel
{
    [PublicAPI]
    [Equals(DoNotAddEqualityOperators = true)]
    public class PlaylistInfo : IIdentifiable
    {
        public string Path { get; private set; } = "";
        public string Id { get; private set; } = "";
        public string Name { get; private set; } = "";
        public string CoreName { get; private set; } = "";

        public PlaylistInfo(string path, string name, string coreName, string id)
        {
            Id = id ?? "";
            Path = path ?? "";
            Name = name ?? "";
            CoreName = coreName ?? "";
        }

        public PlaylistInfo()
        {
        }
    }
}
