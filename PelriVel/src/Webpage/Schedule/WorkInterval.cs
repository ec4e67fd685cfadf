namespace PelriVel.Webpage.Schedule
{
    using System;
    using System.CodeDom.Compiler;
    using System.Diagnostics;

    using Newtonsoft.Json;

    public sealed class WorkInterval : IEquatable<WorkInterval>
    {
        public DayTime TurnOn { get; }
        
        public DayTime TurnOff { get; }

        public WorkInterval(DayTime turnOn, DayTime turnOff)
        {
            this.TurnOn = turnOn;
            this.TurnOff = turnOff;
        }

        [GeneratedCode("Equals.Fody", "4.0.1.0")]
        [DebuggerNonUserCode]
        static bool EqualsInternal(WorkInterval left, WorkInterval right)
        {
            if (!Equals(left.TurnOn, right.TurnOn)) return false;
            if (!Equals(left.TurnOff, right.TurnOff)) return false;
            return true;
        }

        [GeneratedCode("Equals.Fody", "4.0.1.0")]
        [DebuggerNonUserCode]
        public bool Equals(WorkInterval other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            return EqualsInternal(this, other);
        }

        [GeneratedCode("Equals.Fody", "4.0.1.0")]
        [DebuggerNonUserCode]
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            return obj.GetType() == GetType() && EqualsInternal(this, (WorkInterval)obj);
        }

        [GeneratedCode("Equals.Fody", "4.0.1.0")]
        [DebuggerNonUserCode]
        public override int GetHashCode()
        {
            unchecked
            {
                var hash = 0;
                hash = TurnOn?.GetHashCode() ?? 0;
                hash = (hash * 397) ^ (TurnOff?.GetHashCode() ?? 0);
                return hash;
            }
        }
    }
}
