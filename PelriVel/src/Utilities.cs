/*
 * Collects static helpers for JSON, validation, file storage with backups, hashing, paths and
 * messages. JSON calls all share one settings object, which `SetDefaultJsonSettings` can replace.
 * `SafeSave` and `TryParse` work as a pair: a save first moves the old file to a backup path, and
 * a read that fails falls back to that backup. Each file helper has an overload that takes an
 * `IFileSystem`, so tests can pass a fake one. The plain overload uses the real file system, and
 * only that one also triggers `FileSystemSyncHandler` after a write.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using PelriVel.Downloader;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.IO.Abstractions;

namespace PelriVel
{
    [SuppressMessage("ReSharper", "CoVariantArrayConversion")]
    public static class Utilities
    {
        #region Public constants

        /// <summary>
        /// Appended to a file path to name its backup, so "config.json" is kept as
        /// "config.json__backup"; `SafeSave` writes this name and `TryParse` reads it as its
        /// fallback.
        /// </summary>
        public const string BackupPostfix = "__backup";

        #endregion Public constants

        #region Private fields

        /// <summary>
        /// The real file system used by every overload without an `IFileSystem` parameter; `Save`
        /// and `SafeSave` sync only when given a `FileSystem` instance, not an abstraction mock.
        /// </summary>
        private static readonly IFileSystem _realFileSystem = new FileSystem();

        /// <summary>
        /// Shared by all serialize and deserialize helpers: property names become camelCase, dates
        /// are written as ISO strings in UTC, and null properties are left out of the output.
        /// </summary>
        private static JsonSerializerSettings _jsonSettings = new JsonSerializerSettings
        {
            ContractResolver = new DefaultContractResolver
            {
                NamingStrategy = new CamelCaseNamingStrategy()
            },
            DateFormatHandling = DateFormatHandling.IsoDateFormat,
            DateTimeZoneHandling = DateTimeZoneHandling.Utc,
            NullValueHandling = NullValueHandling.Ignore,
        };
        #endregion

        #region Properties

        /// <summary>
        /// Settable so another handler can be plugged in; `SyncFilesystem` calls it after each
        /// write to the real file system.
        /// </summary>
        public static IFileSystemSyncHandler FileSystemSyncHandler { get; set; } = new FileSystemSyncHandler(TerminalManager.GetTerminal());
        /// <summary>
        /// Read anew on each access; used as the timestamp of the core log messages built below.
        /// </summary>
        public static DateTimeOffset UtcTime => DateTimeOffset.UtcNow;
        #endregion

        #region Public methods

        /// <summary>
        /// Replaces the shared settings object as a whole for every later JSON call in the process;
        /// it does not merge with the defaults above.
        /// </summary>
        public static void SetDefaultJsonSettings(JsonSerializerSettings settings)
        {
            _jsonSettings = settings;
        }
        /// <summary>
        /// Преобразует объект в строку в формате JSON
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string SerializeJson(object value)
        {
            return JsonConvert.SerializeObject(value, _jsonSettings);
        }

        /// <summary>
        /// Конвертирует строку json в объект
        /// </summary>
        public static T DeserializeJson<T>(this string json)
        {
            return JsonConvert.DeserializeObject<T>(json, _jsonSettings);
        }

        /// <summary>
        /// Конвертирует строку json в объект
        /// </summary>
        public static object DeserializeJson(string json)
        {
            return JsonConvert.DeserializeObject(json, _jsonSettings);
        }

        public static bool IsValid(object value, out List<ValidationResult> errors)
        {
            errors = Validate(value);

            return errors.Count == 0;
        }

        /// <summary>
        /// Крайне экспериментальный метод с непредсказуемым поведением
        /// Поможет в простых случаях, вроде объектов без циклических ссылок
        /// и:
        /// рекомендуется реализовывать
        /// ValidationAttribute на классы
        /// или
        /// Каким-то образом реализовывать интерфейс IValidatableObject.
        /// </summary>
        /// <returns></returns>
        public static List<ValidationResult> Validate(object value)
        {
            // A single list gathers errors from the top object and from every nested object
            // visited, in that order.
            var results = new List<ValidationResult>();
            // `ValidationContext` throws `ArgumentNullException` for a null instance, so null
            // input fails here rather than returning errors.
            var context = new ValidationContext(value);

            // Passing true checks all property attributes, not only `[Required]`; errors are
            // appended to `results` and the bool result is not needed.
            Validator.TryValidateObject(value, context, results, true);

            // Attribute validation does not descend into nested objects, so the recursive pass
            // walks reference-type properties and validates each of them too.
            RobustValidate(value, results);

            return results;

        }
        /// <summary>
        /// Returns the three headers in a fixed order; the token is placed as given in the device
        /// auth header.
        /// </summary>
        public static (string key, string value)[] GeneratePlatformHeaders(string token, string contentType = "application/json")
        {
            return new[]
            {
                ("Cache-Control", "no-cache"),
                ("Content-Type",  contentType),
                ("km-device-auth", token)
            };
        }

        /// <summary>
        /// Example: "a,,b," split on ',' gives ["a", "b"], because empty pieces are dropped.
        /// </summary>
        public static string[] SplitWithoutEmptyEntries(this string self, params char[] separators)
        {
            if (self == null)
            {
                throw new ArgumentNullException(nameof(self));
            }
            return self.Split(separators, StringSplitOptions.RemoveEmptyEntries);
        }
        #endregion

        #region Files operations

        private static void SyncFilesystem()
        {
            FileSystemSyncHandler.SyncFileSystem();
        }

        /// <summary>
        /// Делает бекап файла, перемещая его в файл с постфиксом __backup, и записывает новое содержимое
        /// Использует реальную файловую систему
        /// </summary>
        public static void SafeSave(string path, string content)
        {
            SafeSave(_realFileSystem, path, content);
        }

        /// <summary>
        /// Order matters: the current file is moved to the backup path before the new file is
        /// created. If writing then fails, the previous content is still in the backup, where
        /// `TryParse` looks next. When `path` does not exist yet, the move logs and does nothing,
        /// and the file is simply created.
        /// </summary>
        public static void SafeSave(this IFileSystem fileSystem, string path, string content)
        {
            if (fileSystem == null)
            {
                throw new ArgumentNullException(nameof(fileSystem));
            }

            var tempCopy = path + BackupPostfix;

            // `SafeMove` deletes any older backup first, so exactly one previous version is kept.
            SafeMove(fileSystem, path, tempCopy);

            // `Create` truncates or creates the file; `StreamWriter` writes UTF-8 without a BOM.
            using (var stream = fileSystem.File.Create(path))
            using (var writer = new StreamWriter(stream))
                writer.Write(content);

            // Sync applies only to the real disk, so tests using a mock file system do not trigger
            // the handler.
            if (fileSystem is FileSystem)
            {
                SyncFilesystem();
            }
        }

        public static void Save(string path, string content)
        {
            Save(_realFileSystem, path, content);
        }

        /// <summary>
        /// Overwrites `path` directly without keeping a backup, so a failure during the write can
        /// leave a partial file.
        /// </summary>
        public static void Save(this IFileSystem fileSystem, string path, string content)
        {
            if (fileSystem == null)
            {
                throw new ArgumentNullException(nameof(fileSystem));
            }

            using (var stream = fileSystem.File.Create(path))
            using (var writer = new StreamWriter(stream))
                writer.Write(content);

            if (fileSystem is FileSystem)
            {
                SyncFilesystem();
            }
        }

        /// <summary>
        /// Получает содержимое файла и парсит его при помощи <paramref name="parser"></paramref>
        /// Устойчив к ошибкам.
        /// В случае ошибки, третьим параметром - <paramref name="result"> вернется default(TEntity).
        /// Метод вернет False в случае ошибки.
        /// В случае ошибки чтения\парсинга бекапного файла будет возвращён false.
        /// </summary>
        public static bool TryParse<T>(string path, Func<string, T> parser, out T result)
        {
            return TryParse(_realFileSystem, path, parser, out result);
        }

        /// <summary>
        /// The main file is tried first; if it is empty, unreadable or the parser throws, the same
        /// parser is tried on the `__backup` copy. The result is false only when both attempts
        /// fail, and then `result` is `default(T)`.
        /// </summary>
        public static bool TryParse<T>(this IFileSystem fileSystem, string path, Func<string, T> parser, out T result)
        {
            if (fileSystem == null)
            {
                throw new ArgumentNullException(nameof(fileSystem));
            }
            if (parser == null)
            {
                throw new ArgumentNullException(nameof(parser));
            }
            if (TryParseInner(fileSystem, path, parser, out result))
            {
                return true;
            }

            //Fallback to backup
            Logger.Info("Trying to restore file from backup");
            var backupFilePath = path + BackupPostfix;

            return TryParseInner(fileSystem, backupFilePath, parser, out result);
        }

        /// <summary>
        /// Any exception from reading or parsing is logged and turned into false, so callers only
        /// see the bool.
        /// </summary>
        private static bool TryParseInner<T>(IFileSystem fileSystem, string path, Func<string, T> parser, out T result)
        {
            try
            {
                var fileInfo = fileSystem.FileInfo.FromFileName(path);

                // A zero-length file counts as a failure without calling the parser, so the backup
                // is tried instead.
                if (fileInfo.Length == 0)
                {
                    result = default(T);
                    return false;
                }

                var content = fileSystem.File.ReadAllText(path);

                result = parser(content);

                return true;
            }
            catch (Exception ex)
            {
                Logger.Error($"Can't parse file from {path}: {ex.Message}");
                result = default(T);
                return false;
            }
        }

        /// <summary>
        /// Reads the string as hex digit pairs, for example "0A1F" becomes {0x0A, 0x1F}. The byte
        /// count is `Length / 2`, so an unpaired last character is not read. A non-hex pair makes
        /// `byte.Parse` throw `FormatException`.
        /// </summary>
        public static byte[] GetByteHash(this string hash)
        {
            if (string.IsNullOrEmpty(hash))
            {
                throw new ArgumentException("Hash can't be empty", nameof(hash));
            }

            var numberChars = hash.Length;

            var result = new byte[numberChars / 2];
            for (var i = 0; i < result.Length; i++)
            {
                var substring = hash.Substring(i * 2, 2);

                result[i] = byte.Parse(substring, NumberStyles.HexNumber);
            }

            return result;
        }

        /// <summary>
        /// Hashes the UTF-8 bytes of the text; the result is always 16 bytes.
        /// </summary>
        public static byte[] ComputeMd5Hash(string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            using (var md5 = MD5.Create())
            {
                return md5.ComputeHash(bytes);
            }
        }

        public static byte[] ComputeMd5Hash(byte[] bytes)
        {
            using (var md5 = MD5.Create())
            {
                return md5.ComputeHash(bytes);
            }
        }

        /// <summary>
        /// Opens the file read-only and hashes it from start to end; the stream is disposed before
        /// returning.
        /// </summary>
        public static byte[] ComputeMd5HashFromFile(this IFileSystem fileSystem, string path)
        {
            if (fileSystem == null)
            {
                throw new ArgumentNullException(nameof(fileSystem));
            }
            using (var stream = fileSystem.File.OpenRead(path))
            using (var md5 = MD5.Create())
            {
                // The stream is rewound to 0 so the hash always covers the whole file.
                if (stream.Position != 0)
                {
                    stream.Position = 0;
                }
                return md5.ComputeHash(stream);
            }
        }

        /// <summary>
        /// The stream is rewound (so it must be seekable if not at 0), read to its end and left
        /// open; disposing it is up to the caller.
        /// </summary>
        public static byte[] ComputeMd5Hash(Stream stream)
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }
            using (var md5 = MD5.Create())
            {
                if (stream.Position != 0)
                {
                    stream.Position = 0;
                }
                return md5.ComputeHash(stream);
            }
        }

        /// <summary>
        /// Hashes `data` with MD5 and compares it with `hash` byte by byte; a `hash` of a different
        /// length gives false.
        /// </summary>
        public static bool IsHashOk(this byte[] data, byte[] hash)
        {
            return ComputeMd5Hash(data).SequenceEqual(hash);
        }

        /// <summary>
        /// The inverse of `GetByteHash`, using uppercase digits: {0x0A, 0xFF} becomes "0AFF".
        /// </summary>
        public static string GetHexHash(this IReadOnlyList<byte> hash)
        {
            if (hash == null)
            {
                throw new ArgumentNullException(nameof(hash));
            }
            var result = new char[hash.Count * 2];
            for (var i = 0; i < hash.Count; i++)
            {
                var hex = hash[i].ToString("X2");
                result[i * 2] = hex[0];
                result[i * 2 + 1] = hex[1];
            }

            return new string(result);
        }

        /// <summary>
        /// Перемещает файлы в папку <param name="outputFolder"/>
        /// </summary>
        public static void MoveAllFiles(string sourceFolder, string outputFolder)
        {
            MoveAllFiles(_realFileSystem, sourceFolder, outputFolder);
        }

        /// <summary>
        /// Moves only the files directly in `sourceFolder`, not subfolders, keeping each file name.
        /// `SafeMove` replaces any file of the same name already in `outputFolder`. `outputFolder`
        /// is not created here.
        /// </summary>
        public static void MoveAllFiles(this IFileSystem fileSystem, string sourceFolder, string outputFolder)
        {
            if (fileSystem == null)
            {
                throw new ArgumentNullException(nameof(fileSystem));
            }
            var files = fileSystem.Directory.EnumerateFiles(sourceFolder);
            foreach (var sourcePath in files)
            {
                var fileName = fileSystem.Path.GetFileName(sourcePath);
                var destPath = fileSystem.Path.Combine(outputFolder, fileName);
                SafeMove(fileSystem, sourcePath, destPath);
            }
        }

        public static void SafeMove(string sourcePath, string destPath)
        {
            SafeMove(_realFileSystem, sourcePath, destPath);
        }

        /// <summary>
        /// A missing source is logged and skipped instead of throwing. The destination is deleted
        /// first because `File.Move` fails if the target already exists.
        /// </summary>
        public static void SafeMove(this IFileSystem fileSystem, string sourcePath, string destPath)
        {
            if (fileSystem == null)
            {
                throw new ArgumentNullException(nameof(fileSystem));
            }
            if (!fileSystem.File.Exists(sourcePath))
            {
                Logger.Debug($"Can't move file from {sourcePath} as it doesn't exist");
                return;
            }
            SafeDelete(fileSystem, destPath);
            fileSystem.File.Move(sourcePath, destPath);
        }

        /// <summary>
        /// Проверяет, запущена ли программа в WSL
        /// </summary>
        /// <returns></returns>
        public static bool IsRunningOnWsl()
        {
            // Linux kernels built for WSL report "Microsoft" in this file; other systems either
            // lack the file or return false. The check is case-sensitive and uses the real disk,
            // not the abstraction.
            var versionPath = "/proc/version";

            if (!File.Exists(versionPath))
            {
                return false;
            }

            return File.ReadAllText(versionPath).Contains("Microsoft");
        }

        public static string GetRelativePath(string path, string baseDirectoryPath)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentException("Path can't be empty", nameof(path));
            }

            if (string.IsNullOrEmpty(baseDirectoryPath))
            {
                throw new ArgumentException("Directory path can't be empty", nameof(baseDirectoryPath));
            }

            // Ordinal prefix test that must end at a separator: a base of "/a" matches "/a/b" but not "/ab/c" or "/a".
            if (path.StartsWith(baseDirectoryPath, StringComparison.Ordinal)
                && path.Length > baseDirectoryPath.Length
                && (baseDirectoryPath[baseDirectoryPath.Length - 1] == Path.DirectorySeparatorChar
                    || path[baseDirectoryPath.Length] == Path.DirectorySeparatorChar))
            {
                // Skips the separator that follows the base: base "/a" and path "/a/b/c" give
                // "b/c", while base "/a/" and path "/a/b" give "b" with nothing extra skipped.
                var charactersToSkip = 1;

                if (baseDirectoryPath[baseDirectoryPath.Length - 1] == Path.DirectorySeparatorChar)
                {
                    charactersToSkip = 0;
                }
                return path.Substring(baseDirectoryPath.Length + charactersToSkip);
            }
            // Paths outside the base, or equal to it, throw instead of returning a path with "..".
            throw new ArgumentException($"Can't get relative path of '{path}' to '{baseDirectoryPath}'");
        }

        public static void CreateDirectory(string directoryPath)
        {
            CreateDirectory(_realFileSystem, directoryPath);
        }

        /// <summary>
        /// A null or empty path is ignored. `CreateDirectory` also creates missing parents and does
        /// nothing when the folder already exists.
        /// </summary>
        public static void CreateDirectory(IFileSystem fileSystem, string directoryPath)
        {
            if (fileSystem == null)
            {
                throw new ArgumentNullException(nameof(fileSystem));
            }
            if (!string.IsNullOrEmpty(directoryPath))
            {
                fileSystem.Directory.CreateDirectory(directoryPath);
            }
        }

        #endregion

        #region Misc

        /// <summary>
        /// An `AggregateException` is checked first: each inner exception is resolved on its own
        /// and the texts are joined with ", ". Otherwise the chain of inner exceptions is followed
        /// to the innermost one, whose message is returned. A null exception gives "".
        /// </summary>
        public static string GetMessage(this Exception exception)
        {
            if (exception is AggregateException aggregateException)
            {
                return string.Join(", ", aggregateException.InnerExceptions.Select(GetMessage));
            }

            if (exception?.InnerException != null)
            {
                return GetMessage(exception.InnerException);
            }

            return exception?.Message ?? "";
        }
        /// <summary>
        /// No errors give "". One error gives one line, such as "Validation error: Name is
        /// required". Several give the header, a colon, a newline and each message on its own line.
        /// An empty header is replaced by the singular or plural default.
        /// </summary>
        public static string GetMessage(IReadOnlyCollection<ValidationResult> errors, string header = "")
        {
            if (errors == null || errors.Count == 0)
            {
                return "";
            }
            if (errors.Count == 1)
            {
                if (string.IsNullOrEmpty(header))
                {
                    header = "Validation error";
                }
                return header + ": " + errors.First().ErrorMessage;
            }

            if (string.IsNullOrEmpty(header))
            {
                header = "Validation errors";
            }
            var sb = new StringBuilder(header + ":\n");

            foreach (var error in errors)
            {
                sb.AppendLine(error.ErrorMessage);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Reads from the start when the stream can seek. The `StreamReader` disposes the stream
        /// when done, so the stream cannot be used afterwards.
        /// </summary>
        public static string AsString(this Stream stream)
        {
            if (stream == null)
            {
                return "";
            }
            if (stream.CanSeek)
            {
                stream.Position = 0;
            }

            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }

        public static CoreMessage GetCoreLogMessage(CoreCmdCode code, string value)
        {
            return CoreMessage.Create(CmdType.log, code, UtcTime, value);
        }
        /// <summary>
        /// A null result is silently skipped; `Ok` is logged at Info, any other result at Warn
        /// together with its message.
        /// </summary>
        public static void LogIfNeeded(string requestName, DownloadResult result)
        {
            if (result == null)
            {
                return;
            }

            if (result.Result == ResponseResult.Ok)
            {
                Logger.Info($"Request {requestName} result is {result.Result}");
            }
            else
            {
                Logger.Warn($"Request {requestName} result is {result.Result}, message: {result.Message}");
            }
        }
        public static void SafeDelete(string path)
        {
            SafeDelete(_realFileSystem, path);
        }

        /// <summary>
        /// Both checks run, so the path is removed whether it names a file or a folder; folders are
        /// deleted with all their contents. Failures are logged at Info and swallowed, so callers
        /// never see an exception.
        /// </summary>
        public static void SafeDelete(this IFileSystem fileSystem, string path)
        {
            if (fileSystem == null)
            {
                throw new ArgumentNullException(nameof(fileSystem));
            }
            try
            {
                if (fileSystem.File.Exists(path))
                {
                    fileSystem.File.Delete(path);
                }
                if (fileSystem.Directory.Exists(path))
                {
                    fileSystem.Directory.Delete(path, true);
                }
            }
            catch (Exception e)
            {
                Logger.Info(e, "Can't delete " + path);
            }
        }


        /// <summary>
        /// Each package becomes "status;Name;Version" and the pieces are joined with ';', so two
        /// packages give "AI;a;1;AI;b;2". No packages give an empty value.
        /// </summary>
        public static CoreMessage GetPackageInstallLog<T>(this IEnumerable<T> packages, string status = "AI") where T : IPackageInfo
        {

            var packagesLogs = packages.Select(p => $"{status};{p.Name};{p.Version}");

            var packagesString = string.Join(";", packagesLogs);
            var commandLog = CoreMessage.Create(CmdType.log, CoreCmdCode.PackageVersion, UtcTime, packagesString);
            return commandLog;
        }
        /// <summary>
        /// Inclusive range: 200 and 299 count as success, 300 does not.
        /// </summary>
        public static bool IsSuccessStatusCode(this HttpStatusCode status)
        {
            return ((int)status >= 200) && ((int)status <= 299);
        }

        /// <summary>
        /// Returns the `EnumMember` value if the member has one, otherwise the member name. A
        /// combined flags value such as "A, B" matches no member name, so it falls back to that
        /// text.
        /// </summary>
        public static string GetEnumMemberValue<T>(this T enumVal)
            where T : System.Enum
        {
            var type = typeof(T);
            var memInfo = type.GetMember(enumVal.ToString());
            var attributes = memInfo.FirstOrDefault()?.GetCustomAttributes(false).OfType<EnumMemberAttribute>();
            return attributes?.FirstOrDefault()?.Value ?? enumVal.ToString();
        }

        /// <summary>
        /// True only for the three listed device types; any other value, including ones added
        /// later, is false.
        /// </summary>
        public static bool IsSmartDevice(this DeviceType deviceType)
        {
            return deviceType == DeviceType.SmartBox1
                || deviceType == DeviceType.SmartBox6
                || deviceType == DeviceType.SmartBox12;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Walks the public properties of an object and validates every nested object it reaches,
        /// recursing into it. Values that are skipped: nulls, value types, the object itself,
        /// arrays, lists, strings and dictionaries, so collection items are never checked. Errors
        /// are appended to the caller's list.
        /// </summary>
        private static void RobustValidate(object currentObject, List<ValidationResult> results)
        {
            if (currentObject == null)
                throw new ArgumentNullException(nameof(currentObject));

            var properties = currentObject.GetType().GetProperties();

            foreach (var property in properties)
            {
                var obj = property.GetValue(currentObject);

                if (!(obj != null && !obj.GetType().IsValueType && obj != currentObject && !(obj is Array) && !(obj is IList)
                      && !(obj is string)) || obj is IDictionary)
                {
                    continue;
                }
                var subcontext = new ValidationContext(obj);

                Validator.TryValidateObject(obj, subcontext, results, true);

                RobustValidate(obj, results);
            }
        }
        #endregion
    }
}
