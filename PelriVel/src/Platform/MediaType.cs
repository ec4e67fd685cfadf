/*
 * Platform media types; EnumMember maps each one to its lowercase wire string: campaign, playlist
 * or system.
 */
using System.Runtime.Serialization;

namespace PelriVel.Platform
{
    public enum MediaType
    {
        [EnumMember(Value = "campaign")]
        Campaign,

        [EnumMember(Value = "playlist")]
        Playlist,

        [EnumMember(Value = "system")]
        System
    }
}
