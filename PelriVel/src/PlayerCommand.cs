/*
 * Turns player command strings into PlayerCommand values and gives each distinct command name a
 * numeric code in a process-wide map. Every constructor call takes the first word of the string as
 * the name and adds it to the map if it is not there yet. The shared static instances are made
 * first when the class initialises, so they take the lowest codes. The factory methods build
 * parameterised commands, and equality compares the full command text.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;

namespace PelriVel
{
    public class PlayerCommand : IEquatable<PlayerCommand>
    {
        private static readonly object _lockObject = new object();
        /// <summary>
        /// Never changed in place: a new immutable map replaces the old one under the lock, so
        /// readers that skip the lock still see a complete map.
        /// </summary>
        private static ImmutableDictionary<string, int> _nameCodeMap = ImmutableDictionary<string, int>.Empty;
        private static int _commandCodeSeed = 10000;

        /// <summary>
        /// These must stay below the three fields above, because static fields initialise in text
        /// order and the constructor needs the map and seed ready.
        /// </summary>
        public static readonly PlayerCommand Play = new PlayerCommand("play");
        public static readonly PlayerCommand Stop = new PlayerCommand("stop");
        public static readonly PlayerCommand Pause = new PlayerCommand("pause");
        public static readonly PlayerCommand NextVideo = new PlayerCommand("next");
        public static readonly PlayerCommand GetVolume = new PlayerCommand("volget");
        public static readonly PlayerCommand PreviousVideo = new PlayerCommand("prev");
        public static readonly PlayerCommand ClearPlaylist = new PlayerCommand("clear");
        public static readonly PlayerCommand GetPlaybackTime = new PlayerCommand("get_time");

        public string Value { get; }
        public string Name { get; }

        public static IReadOnlyDictionary<string, int> NameCodeMap => _nameCodeMap;

        internal PlayerCommand(string command)
        {
            Value = command;
            Name = GetCommandName(command);

            if (!_nameCodeMap.ContainsKey(Name))
            {
                lock (_lockObject)
                {
                    // Checked again inside the lock because another thread may have added the same
                    // name between the first check and taking the lock.
                    if (!_nameCodeMap.ContainsKey(Name))
                    {
                        // With the order above, "play" gets 10000, "stop" 10001, and "get_time"
                        // 10007. Later names continue from 10008, and "goto 1" and "goto 2" share
                        // one code.
                        _nameCodeMap = _nameCodeMap.Add(Name, _commandCodeSeed++);
                    }
                }
            }
        }

        public static string GetCommandName(string command)
        {
            if (string.IsNullOrEmpty(command))
            {
                throw new ArgumentException("Can't parse player command from empty string", nameof(command));
            }

            return command.Split(' ')[0].Trim();
        }

        #region object commands
        /// <summary>
        /// The argument is zero-based and the command text is one-based, so GoTo(0) gives "goto 1".
        /// </summary>
        public static PlayerCommand GoTo(int index) => new PlayerCommand($"goto {index + 1}");
        public static PlayerCommand Seek(int seconds) => new PlayerCommand($"seek {seconds}");
        public static PlayerCommand SetVolume(int value) => new PlayerCommand($"volume {value}");
        public static PlayerCommand PlaySingleMedia(string coreName) => new PlayerCommand($"addMedia {coreName}");
        public static PlayerCommand Repeat(bool isActive) {
            var isActiveString = isActive ? "on" : "off";
            return new PlayerCommand("repeat " + isActiveString);
        }

        #endregion object commands

        #region constructors

        public static PlayerCommand FromSingleAppPlayerCmdCode(SingleApp.SingleAppPlayerCmdCode code)
        {
            return code switch
            {
                SingleApp.SingleAppPlayerCmdCode.Play => Play,
                SingleApp.SingleAppPlayerCmdCode.Pause => Pause,
                SingleApp.SingleAppPlayerCmdCode.Stop => Stop,
                SingleApp.SingleAppPlayerCmdCode.Next => NextVideo,
                SingleApp.SingleAppPlayerCmdCode.Previous => PreviousVideo,
                _ => throw new ArgumentException($"Unexpected {nameof(SingleApp.SingleAppPlayerCmdCode)} value: {code}"),
            };
        }

        #endregion constructors

        #region equality
        public bool Equals(PlayerCommand other)
        {
            if (other == null)
            {
                return false;
            }

            // Compares the full text, so "seek 5" and "seek 10" are not equal even though they
            // share a name and code.
            return Value == other.Value;
        }

        public override bool Equals(object obj) => Equals(obj as PlayerCommand);
        public override int GetHashCode() => Value.GetHashCode();
        #endregion
    }
}
