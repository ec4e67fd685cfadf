/*
 * Pairs the outcome of decrypting a downloaded media file with the outcome of verifying its
 * signature.
 */
namespace PelriVel {
	public sealed class DownloadedMediaHandlerResult {
        public Result DecryptionResult              { get; }
			public Result<bool> SignatureVerificationResult { get; }

        public DownloadedMediaHandlerResult(Result decryptionResult, Result<bool> signatureVerificationResult) {
            DecryptionResult              = decryptionResult;
				SignatureVerificationResult = signatureVerificationResult;
        }

        /// <summary>
        /// Shared all-success value: decryption succeeded and signature verification succeeded with
        /// the value true.
        /// </summary>
        public static readonly DownloadedMediaHandlerResult Ok = new DownloadedMediaHandlerResult(Result.Ok(), Result.Ok(true));

    }
}
