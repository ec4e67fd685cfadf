using System;
using System.IO;
using System.Linq;
using PelriVel;
using YamlDotNet.Serialization;

namespace DorreNex
{
    /// <summary>
    /// YAML files of the service: keys are the property names as written, setters may be private.
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// Reads the file and validates the result; a missing file, a bad key or a value outside its
        /// range throws.
        /// </summary>
        public static T LoadYamlFile<T>(string path)
        {
            var deserializer = new DeserializerBuilder().IncludeNonPublicProperties().Build();
            var result = deserializer.Deserialize<T>(File.ReadAllText(path));
            if (!Utilities.IsValid(result, out var errors))
            {
                throw new Exception($"Invalid {path}: " + string.Join("; ", errors.Select(e => e.ErrorMessage)));
            }

            return result;
        }

        public static void SaveYamlFile<T>(string path, T value)
        {
            File.WriteAllText(path, new SerializerBuilder().Build().Serialize(value));
        }
    }
}
