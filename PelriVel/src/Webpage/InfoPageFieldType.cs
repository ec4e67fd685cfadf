/*
 * Field kinds for the info page. EnumMember values replace member names when a serializer honours
 * them.
 */
using System.Runtime.Serialization;

namespace PelriVel.Webpage
{
    public enum InfoPageFieldType
    {
        [EnumMember(Value = "info")] Info = 0,
        [EnumMember(Value = "success")] Success = 1,
        /// <summary>
        /// Error is written as "danger" and Warning as "alert", not under their member names.
        /// </summary>
        [EnumMember(Value = "danger")] Error = 2,
        [EnumMember(Value = "alert")] Warning = 3,
        [EnumMember(Value = "link")] Link = 4
    }
}
