/*
 * Settings for the two stores. The attributes limit ChunkRecordCount to 1–1,000,000 records and
 * MaxArchiveSizeKb to 1–102,400 KB, and require non-empty paths. Message settings add a sequence
 * number file.
 */
using PelriVel;
using System;
using System.ComponentModel.DataAnnotations;

namespace LogStorage
{
    public class LogStorageConfig
    {
        public AnalyticReportStorageConfig AnalyticReportStorageSettings { get; set; }

        public MessageLogStorageConfig MessageLogStorageSettings { get; set; }
    }

    public class AnalyticReportStorageConfig
    {
        [NonEmptyString]
        public string StoragePath { get; set; }

        [Range(1, 1000000)]
        public int ChunkRecordCount { get; set; }

        [Range(1, 102400)]
        public int MaxArchiveSizeKb { get; set; }
    }

    public class MessageLogStorageConfig: AnalyticReportStorageConfig
    {
        [NonEmptyString]
        public string SequenceNumberFilepath { get; set; }
    }
}
