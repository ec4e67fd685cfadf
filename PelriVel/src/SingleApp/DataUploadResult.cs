/*
 * Possible outcomes of a data upload, with Ok as zero.
 */
namespace PelriVel.SingleApp
{
    public enum DataUploadResult
    {
        Ok,

        Error,

        Canceled,

        NotEnoughSpace,

        AlreadyExists
    }
}
