/*
 * Upload command codes numbered upward from 1001 through 1005.
 */
namespace PelriVel.SingleApp
{
    public enum DataUploadCmdCode
    {
        StartUpload = 1001,

        ChunkRequest,

        ChunkResponse,

        ReportFinish,

        StartInstallUpdate
    }
}
