using System.IO;

namespace PelriVel.CustomCms
{
    /// <summary>
    /// A media file downloaded from the custom CMS with its Content-MD5 header, if any.
    /// </summary>
    public sealed class CustomCmsMediaResult
    {
        public Stream Content { get; }

        public string ContentMd5 { get; }

        public CustomCmsMediaResult(Stream content, string contentMd5)
        {
            Content = content;
            ContentMd5 = contentMd5;
        }
    }
}
