/*
 * Pairs an output string with an integer exit code as an immutable value; equality and hashing
 * both use those two fields, so equal results hash alike.
 */
using System;
using System.Collections.Generic;

namespace PelriVel
{
    public readonly struct ExecuteResult : IEquatable<ExecuteResult>
    {
        public string Output { get; }

        public int ExitCode { get; }

        public ExecuteResult(string output, int exitCode)
        {
            Output = output;
            ExitCode = exitCode;
        }

        /// <summary>
        /// Defaults the exit code to 0, so FromResult("ok") equals new ExecuteResult("ok", 0).
        /// </summary>
        public static ExecuteResult FromResult(string output, int exitCode = 0) => new(output, exitCode);

        public override int GetHashCode()
        {
            int hashCode = 1165178744;
            // EqualityComparer handles a null Output, as in default(ExecuteResult), without
            // throwing.
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Output);
            hashCode = hashCode * -1521134295 + ExitCode.GetHashCode();
            return hashCode;
        }

        public override bool Equals(object obj) => obj is ExecuteResult other && Equals(other);

        public static bool operator ==(ExecuteResult left, ExecuteResult right) => left.Equals(right);

        public static bool operator !=(ExecuteResult left, ExecuteResult right) => !(left == right);

        /// <summary>
        /// String == compares contents ordinally, and two null outputs count as equal.
        /// </summary>
        public bool Equals(ExecuteResult other) => Output == other.Output && ExitCode == other.ExitCode;
    }
}
