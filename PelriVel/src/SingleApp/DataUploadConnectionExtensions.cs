/*
 * Extension helpers that send the ReportFinish command over an IDataUploadConnection, either for a
 * media upload or for a software update.
 */
using System;

using JetBrains.Annotations;

namespace PelriVel.SingleApp
{
    public static class DataUploadConnectionExtensions
    {
        /// <summary>
        /// Wraps result, filename and error text in a FinishMediaMessage before sending;
        /// errorMessage defaults to an empty string, not null.
        /// </summary>
        public static void ReportFinish([NotNull] this IDataUploadConnection self,
                                        DataUploadResult result,
                                        string filename,
                                        string errorMessage = "")
        {
            // A null receiver fails here with ArgumentNullException instead of a
            // NullReferenceException at the SendMessage call.
            if (self == null)
            {
                throw new ArgumentNullException(nameof(self));
            }

            var message = new FinishMediaMessage(result, filename, errorMessage);
            self.SendMessage(DataUploadCmdCode.ReportFinish, message);
        }

        /// <summary>
        /// Sends the prebuilt update message as is, under the same ReportFinish command code as the
        /// media overload.
        /// </summary>
        public static void ReportFinish([NotNull] this IDataUploadConnection self, FinishUpdateMessage message)
        {
            if (self == null)
            {
                throw new ArgumentNullException(nameof(self));
            }

            self.SendMessage(DataUploadCmdCode.ReportFinish, message);
        }
    }
}
