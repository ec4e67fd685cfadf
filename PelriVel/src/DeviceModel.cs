/*
 * EnumMember gives DT_L, MS_L and MS_L_UB hyphenated text names wherever a serializer reads that
 * attribute.
 */
using System.Runtime.Serialization;

namespace PelriVel
{
    public enum DeviceModel
    {
        C,
        D,
        DT,
        MS,
        [EnumMember(Value = "DT-L")]
        DT_L,
        [EnumMember(Value = "MS-L")]
        MS_L,
        [EnumMember(Value = "MS-L-UB")]
        MS_L_UB,
        Masterbox,
        Video,
        Digital,
        Pro3,
        Pro4
    }
}
