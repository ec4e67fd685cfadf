/*
 * Arguments for a media upload: a name, id and data required in JSON, optional extra text, a
 * progress reporter, a cancellation token and a connect timeout.
 */
using System;
using System.Threading;
using Newtonsoft.Json;

namespace PelriVel.SingleApp
{
    public class MediaUploadArgs
    {
        /// <summary>
        /// Required.Always makes Newtonsoft.Json reject input in which this property is missing or
        /// null.
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        public string Name { get; }

        [JsonProperty(Required = Required.Always)]
        public string Id { get; }

        [JsonProperty(Required = Required.Always)]
        public byte[] Data { get; }

        public string AdditionalInfo { get; }

        public Progress<float> Progress { get; }

        public CancellationToken Token { get; }

        public TimeSpan ConnectTimeout { get; }

        public MediaUploadArgs(string name, string id, byte[] data, string additionalInfo = "", TimeSpan? connectTimeout = null, CancellationToken token = default)
        {
            Name = name;
            Id = id;
            Data = data;
            Token = token;
            AdditionalInfo = additionalInfo ?? "";
            // Each instance gets its own Progress<float>, which captures the current
            // SynchronizationContext when it is created. A null timeout becomes TimeSpan.MaxValue.
            Progress = new Progress<float>();
            ConnectTimeout = connectTimeout ?? TimeSpan.MaxValue;
        }
    }
}
