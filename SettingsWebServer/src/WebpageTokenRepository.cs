/*
 * Persists web page session tokens as a JSON list in one file and converts between
 * WebpageSessionToken and its DTO in both directions. LoadTokens returns an empty list when the
 * file is missing or cannot be read or parsed; otherwise it rebuilds each token with its
 * encryption and authorization state. SaveTokens deletes the file when there are no tokens and
 * otherwise rewrites the whole list, but it skips the write when the count matches the last save
 * and less than MinRewriteInterval has passed. The config type supplies the file name and that
 * interval.
 */
using System;
using System.Collections.Generic;
using System.IO.Abstractions;
using System.Linq;
using PelriVel;
using PelriVel.Webpage;
using Logging = PelriVel.Logger;

namespace SettingsWebServer
{
    public sealed class WebpageTokenRepository : IWebpageTokenRepository
    {
        public IFileSystem FileSystem { get; }
        public WebpageTokenRepositoryConfig Config { get; }
        /// <summary>
        /// Starting at MinValue makes the elapsed time on the first save huge, so the first call is
        /// never throttled, even with zero tokens.
        /// </summary>
        private DateTimeOffset _lastSaveTime = DateTimeOffset.MinValue;
        private int _lastSaveTokenCount = 0;


        public WebpageTokenRepository(IFileSystem fileSystem, WebpageTokenRepositoryConfig config)
        {
            FileSystem = fileSystem;
            Config = config;
            // The parent directory is created up front, so later writes need only the file itself.
            PelriVel.Utilities.CreateDirectory(fileSystem, fileSystem.Path.GetDirectoryName(config.Filename));
        }


        public List<WebpageSessionToken> LoadTokens()
        {
            if (!FileSystem.File.Exists(Config.Filename))
                return new List<WebpageSessionToken>();

            try
            {
                var json = FileSystem.File.ReadAllText(Config.Filename);
                var tokenDtos = PelriVel.Utilities.DeserializeJson<List<WebpageSessionTokenDto>>(json);
                // Any read or parse failure, including a null result from deserialization reaching
                // Select, falls into the catch and yields an empty list.
                return tokenDtos.Select(ConvertToken).ToList();
            }
            catch (Exception ex)
            {
                Logging.Info($"Can't parse webpage tokens: {ex.GetMessage()}");
                return new List<WebpageSessionToken>();
            }
        }


        public void SaveTokens(IReadOnlyCollection<WebpageSessionToken> tokens)
        {
            // With a 60 second interval, saving 3 tokens at t=0 and 3 again at t=30s skips the
            // second write even if token fields changed, while 4 tokens at t=30s writes at once;
            // with a zero interval nothing is ever skipped.
            if ((tokens?.Count ?? 0) == _lastSaveTokenCount && (Utilities.UtcTime - _lastSaveTime) < Config.MinRewriteInterval)
                return;

            if (tokens == null || tokens.Count == 0)
            {
                Utilities.SafeDelete(FileSystem, Config.Filename);
            }
            else
            {
                // Select is lazy, so the DTOs are produced while SerializeJson enumerates them.
                var tokenDtos = tokens.Select(ConvertToken);
                var json = PelriVel.Utilities.SerializeJson(tokenDtos);
                FileSystem.File.WriteAllText(Config.Filename, json);
            }

            // The throttle state is updated only after the delete or write returns, so a throwing
            // write leaves the next call unthrottled.
            _lastSaveTime = Utilities.UtcTime;
            _lastSaveTokenCount = tokens?.Count ?? 0;
        }


        public static WebpageSessionToken ConvertToken(WebpageSessionTokenDto tokenDto)
        {
            var token = new WebpageSessionToken(tokenDto.Token, tokenDto.ExpirationTime)
            {
                ShowMenu = tokenDto.ShowMenu
            };
            // A DTO without an AES config gives a token with no session encryption engine.
            if (tokenDto.AesConfig != null)
                token.SetupEncryption(new AesCryptoEngine(tokenDto.AesConfig));
            if (tokenDto.IsAuthorized)
                token.Authorize();
            return token;
        }

        /// <summary>
        /// This is the inverse of the method above: a token without an engine stores a null AES
        /// config, which loading turns back into no encryption.
        /// </summary>
        public static WebpageSessionTokenDto ConvertToken(WebpageSessionToken token) =>
                    new WebpageSessionTokenDto(
                        token.Token,
                        token.SessionCryptoEngine?.Config,
                        token.ExpirationTime,
                        token.IsAuthorized,
                        token.ShowMenu);
    }

    public sealed class WebpageTokenRepositoryConfig
    {
        [NonEmptyString]
        public string Filename { get; private set; }

        /// <summary>
        /// The range allows zero to ten minutes; zero disables the rewrite throttle in SaveTokens.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Range(typeof(TimeSpan), "00:00:00", "00:10:00")]
        public System.TimeSpan MinRewriteInterval { get; private set; }


        /// <summary>
        /// Leaves Filename null and MinRewriteInterval zero until the properties are set.
        /// </summary>
        public WebpageTokenRepositoryConfig()
        {
        }


        public WebpageTokenRepositoryConfig(string filename, TimeSpan minRewriteInterval)
        {
            Filename = filename;
            MinRewriteInterval = minRewriteInterval;
        }
    }
}
