/*
 * Models the device information page as a list of tables, each with a header and fields. Every
 * field has a header, a message and a severity type serialized as its enum name. Static helpers on
 * DeviceInfoField create fields of a given type.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace PelriVel.Webpage
{
    public class DeviceInfoModel
    {
        [JsonProperty("information")]
        public IReadOnlyList<DeviceInfoTable> Information { get; }

        public DeviceInfoModel(IEnumerable<DeviceInfoTable> information)
        {
            // ToList copies the sequence once, so later changes to a lazy or mutable source do not
            // show up; a null argument throws.
            Information = information.ToList();
        }
    }

    public class DeviceInfoTable
    {
        public string Header { get; }
        public IReadOnlyList<DeviceInfoField> Fields { get; }

        public DeviceInfoTable(string header, IReadOnlyList<DeviceInfoField> fields)
        {
            Header = header;
            // Unlike DeviceInfoModel, the field list is kept by reference, not copied.
            Fields = fields;
        }
    }

    public class DeviceInfoField
    {
        public string Header { get; }
        public string Message { get; }

        [JsonConverter(typeof(StringEnumConverter))]
        public InfoPageFieldType Type { get; }

        public DeviceInfoField(string header, string message, InfoPageFieldType type)
        {
            Header = header;
            Message = message;
            Type = type;
        }

        public static DeviceInfoField CreateField(string header, string message, InfoPageFieldType type = InfoPageFieldType.Info) =>
            new DeviceInfoField(header, message, type);

        public static DeviceInfoField CreateInfoField(string header, string message) =>
            new DeviceInfoField(header, message, InfoPageFieldType.Info);
        
        public static DeviceInfoField CreateErrorField(string header, string message) =>
            new DeviceInfoField(header, message, InfoPageFieldType.Error);
        
        public static DeviceInfoField CreateWarningField(string header, string message) =>
            new DeviceInfoField(header, message, InfoPageFieldType.Warning);
    }
}
