using System;
using System.Threading.Tasks;
using PelriVel;

namespace MediaLibrary
{
    /// <summary>
    /// Places media received from outside (the mobile app upload) in the library: the file goes to
    /// the path of its id's core name and is then added as a media item. Nothing is decrypted here,
    /// and the signature is checked by the core when it adds the media to its database.
    /// </summary>
    public sealed class ExternalMediaHandler : IExternalMediaHandler
    {
        public IMediaLibrary MediaLibrary { get; }

        public ExternalMediaHandler(IMediaLibrary mediaLibrary)
        {
            MediaLibrary = mediaLibrary;
        }

        public string GetMediaPath(string id) => MediaLibrary.GetMediaItemPath(MediaLibrary.GetMediaItemCoreName(id));

        /// <summary>
        /// A failure to add the file is reported as the decryption result; the signature result
        /// is never true, since no signature is verified here.
        /// </summary>
        public async Task<DownloadedMediaHandlerResult> AddMedia(AddMediaItemArgs args)
        {
            var notVerified = Result.Fail<bool>(ApiErrors.Warning, "Media signature is verified by the core");
            try
            {
                await MediaLibrary.AddMediaItem(args).ConfigureAwait(false);
                return new DownloadedMediaHandlerResult(Result.Ok(), notVerified);
            }
            catch (Exception e)
            {
                Logger.Warn(e, "Add external media error");
                return new DownloadedMediaHandlerResult(Result.Fail(ApiErrors.UnknownError, e.Message), notVerified);
            }
        }
    }
}
