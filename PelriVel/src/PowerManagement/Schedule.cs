/*
 * Keeps power actions sorted by time and finds the actions on either side of a given instant.
 * AddAction swaps in a new immutable list under a lock, so a list already returned by Actions
 * never changes afterwards.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace PelriVel.PowerManagement
{
    public sealed class Schedule : IReadOnlySchedule
    {
        private ImmutableList<PowerAction> _actions;
        public IReadOnlyList<PowerAction> Actions => _actions;
        private readonly object _lockObject = new object();

        public Schedule(IReadOnlyList<PowerAction> actions)
        {
            _actions = actions.ToImmutableList();
        }

        public static Schedule CreateEmptySchedule()
        {
            return new Schedule(Array.Empty<PowerAction>());
        }

        public void AddAction(PowerAction action)
        {
            lock (_lockObject)
            {
                // Equal times go after the existing ones. An action at or after the last one is
                // appended; otherwise it goes before the first strictly later action. With times
                // 8, 12 and 18, a new 12 lands at index 2, after the existing 12.
                if (_actions.IsEmpty || _actions.Last().Time <= action.Time)
                {
                    _actions = _actions.Add(action);
                    return;
                }

                var actionIndex = _actions.FindIndex(a => a.Time > action.Time);
                _actions = _actions.Insert(actionIndex, action);
            }
        }

        /// <summary>
        /// Returns the latest action at or before time and the first action after it, with null on
        /// a side that has none. With 8, 12 and 18, a time of 12 yields (12, 18) and a time of 7
        /// yields (null, 8).
        /// </summary>
        public (PowerAction lastAction, PowerAction nextAction) GetActions(DateTimeOffset time)
        {
            if (_actions.Count == 0)
            {
                return (null, null);
            }

            if (time < _actions[0].Time)
            {
                return (null, _actions[0]);
            }

            if (time >= _actions.Last().Time)
            {
                return (_actions.Last(), null);
            }

            var actionIndex = _actions.FindIndex(a => a.Time > time);
            return (_actions[actionIndex - 1], _actions[actionIndex]);
        }
    }
}
