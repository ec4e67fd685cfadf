/*
 * Read-only list of power actions, plus the last and next action for a given time.
 */
using System;
using System.Collections.Generic;

namespace PelriVel.PowerManagement
{
    public interface IReadOnlySchedule
    {
        IReadOnlyList<PowerAction> Actions { get; }

        (PowerAction lastAction, PowerAction nextAction) GetActions(DateTimeOffset time);
    }
}
