/*
 * Picks the no-op terminal on Windows NT platforms and the bash-backed terminal everywhere else.
 */
using System;

namespace PelriVel
{
    public static class TerminalManager
    {
        public static ITerminal GetTerminal() => Environment.OSVersion.Platform == PlatformID.Win32NT ? new FakeTerminal() : (ITerminal) new Terminal();
    }
}
