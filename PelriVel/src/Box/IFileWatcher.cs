/*
 * Disposable watcher exposing one FilePath and a Changed event of type FileSystemEventHandler.
 */
using System;
using System.IO;

namespace PelriVel.Box
{
    public interface IFileWatcher : IDisposable
    {
        event FileSystemEventHandler Changed;

        string FilePath { get; }
    }
}
