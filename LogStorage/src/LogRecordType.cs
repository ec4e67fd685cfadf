using pbr = global::Google.Protobuf.Reflection;

namespace LogStorage
{
    /// <summary>
    /// The type byte written before each record of a chunk. Values are those of the LogRecordType
    /// enum in the embedded descriptor of LogProtobufReflection.
    /// </summary>
    public enum LogRecordType
    {
        [pbr::OriginalName("Message")] Message = 0,
        [pbr::OriginalName("AnalyticReport")] AnalyticReport = 1,
        [pbr::OriginalName("StringDeclaration")] StringDeclaration = 2,
    }
}
