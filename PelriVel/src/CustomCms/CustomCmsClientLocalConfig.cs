using System;

namespace PelriVel.CustomCms
{
    /// <summary>
    /// The device's own custom CMS settings, set from the app and kept in the local config.
    /// </summary>
    public class CustomCmsClientLocalConfig
    {
        public string EndPoint { get; set; }

        public bool CustomCmsEnabled { get; set; }

        public TimeSpan RequestInterval { get; set; }

        public static CustomCmsClientLocalConfig GetDefaultConfig() =>
            new CustomCmsClientLocalConfig
            {
                EndPoint = "",
                CustomCmsEnabled = false,
                RequestInterval = TimeSpan.FromMinutes(1)
            };

        public bool IsEndPointValid() =>
            Uri.TryCreate(EndPoint, UriKind.Absolute, out Uri uri)
            && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
    }
}
