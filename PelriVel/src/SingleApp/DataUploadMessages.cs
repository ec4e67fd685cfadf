/*
 * Two immutable types: a header pairing a DataUploadCmdCode with a string value, and a message
 * combining that header with a raw byte payload whose array is kept by reference.
 */
using JetBrains.Annotations;

namespace PelriVel.SingleApp
{
    public class DataUploadHeader
    {
        public DataUploadCmdCode Code { get; }
        public string Value { get; }

        public DataUploadHeader(DataUploadCmdCode code, string value)
        {
            Code = code;
            Value = value;
        }
    }

    public class DataUploadMessage
    {
        public DataUploadHeader Header { get; }

        public byte[] Data { get; }

        public DataUploadMessage(DataUploadHeader header, byte[] data)
        {
            Header = header;
            Data = data;
        }
    }
}
