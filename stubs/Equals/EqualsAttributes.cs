// Stand-in for the Equals.Fody attributes, written from their callers in PelriVel.
// The weaver is not used: the equality members it wrote are written by hand in each marked class.
using System;

// [Equals] is named both with and without `using Equals;`, so it stands in the global namespace.
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
public sealed class EqualsAttribute : Attribute
{
    public bool DoNotAddEqualityOperators { get; set; }
}

namespace Equals
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public sealed class EquatableAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class IgnoreDuringEqualsAttribute : Attribute
    {
    }
}

namespace Equals.Fody
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public sealed class AddEqualsAttribute : Attribute
    {
    }
}
