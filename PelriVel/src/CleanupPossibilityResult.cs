using System.Collections.Generic;
using System.IO.Abstractions;

namespace PelriVel
{
    /// <summary>
    ///     Формат результата запроса возможности удаления.
    ///     Необходим чтобы уменьшить число обращений к файловой системе.
    /// </summary>
    public class CleanupPossibilityResult
    {
        public bool IsCleanUpPossible { get; }

        public IReadOnlyList<IFileInfo> FilesToDelete { get; }

        /// <summary>
        /// True only when the target can be reached and at least one file was picked, so an already
        /// sufficient free space gives false here.
        /// </summary>
        public bool IsCleanUpNeeded =>
            IsCleanUpPossible && FilesToDelete.Count > 0;

        public CleanupPossibilityResult(bool isCleanUpPossible, IReadOnlyList<IFileInfo> filesToDelete)
        {
            IsCleanUpPossible = isCleanUpPossible;
            // The list is kept as given; when cleanup is impossible it still holds every candidate
            // counted.
            FilesToDelete = filesToDelete;
        }
    }
}
