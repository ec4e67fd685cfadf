/*
 * Pairs two stores, one holding core log messages as IndexedCoreMessage and one holding analytic
 * reports. Each operation comes in a log form and an analytic form: add a record, archive the
 * current chunk, and list, fetch or delete archives by string ID.
 */
using System.Collections.Generic;

namespace PelriVel
{
    public interface ILogManager
    {
        ILogStorage<IndexedCoreMessage> MessageLogStorage { get; }
        ILogStorage<CoreAnalyticReport> AnalyticReportStorage { get; }
        void Add(CoreMessage log);
        void Add(CoreAnalyticReport report);
        List<string> GetLogArchiveIdentifiers();
        List<string> GetAnalyticArchiveIdentifiers();
        LogArchive<IndexedCoreMessage> GetLogArchive(string id);
        LogArchive<CoreAnalyticReport> GetAnalyticArchive(string id);
        void ArchiveCurrentLogChunk();
        void ArchiveCurrentAnalyticChunk();
        bool DeleteLogArchive(string id);
        bool DeleteAnalyticArchive(string id);
        void Clear();
    }
}
