/*
 * Immutable five-value holder with value semantics, built like Pair but for five components.
 * Equals checks the components in order through their default comparers, GetHashCode folds all
 * five hashes into one value, and ToString fills an argument array at looked-up indexes and
 * formats it with a looked-up string.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

internal sealed class Quintuple<T0, T1, T2, T3, T4> {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private readonly T0 first;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private readonly T1 second;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private readonly T2 third;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private readonly T3 fourth;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private readonly T4 fifth;
    public T0 First => first;
    public T1 Second => second;
    public T2 Third => third;
    public T3 Fourth => fourth;
    public T4 Fifth => fifth;

    [DebuggerHidden]
    public Quintuple(T0 first, T1 second, T2 third, T3 fourth, T4 fifth) {
        this.first=first;
        this.second=second;
        this.third=third;
        this.fourth=fourth;
        this.fifth=fifth;
    }

    [DebuggerHidden]
    public override bool Equals(object obj) {
        Quintuple<T0, T1, T2, T3, T4> other = obj as Quintuple<T0, T1, T2, T3, T4>;
        // This is the fast path for the same instance; any argument that is not a Quintuple with
        // these type arguments leaves other null and falls through to false.
        if (ReferenceEquals(this, other)) {
            return ResourceArrays.GetInt32(1) != 0;
        }
        // The && chain stops at the first differing component, so later comparers are not called;
        // null components are handled by EqualityComparer's default comparison rather than
        // throwing.
        if (other != null
            && EqualityComparer<T0>.Default.Equals(this.first, other.first)
            && EqualityComparer<T1>.Default.Equals(this.second, other.second)
            && EqualityComparer<T2>.Default.Equals(this.third, other.third)
            && EqualityComparer<T3>.Default.Equals(this.fourth, other.fourth)) {
            return EqualityComparer<T4>.Default.Equals(this.fifth, other.fifth);
        }
        return ResourceArrays.GetInt32(0) != 0;
    }

    [DebuggerHidden]
    public override int GetHashCode() {
        // Each step multiplies the running value by the same looked-up multiplier before adding
        // the next component hash; equal quintuples hash alike because Equals uses the same
        // comparers.
        return (((((ResourceArrays.GetInt32(2) * ResourceArrays.GetInt32(3) + EqualityComparer<T0>.Default.GetHashCode(this.first)) * ResourceArrays.GetInt32(3) + EqualityComparer<T1>.Default.GetHashCode(this.second)) * ResourceArrays.GetInt32(3) + EqualityComparer<T2>.Default.GetHashCode(this.third)) * ResourceArrays.GetInt32(3) + EqualityComparer<T3>.Default.GetHashCode(this.fourth)) * ResourceArrays.GetInt32(3) + EqualityComparer<T4>.Default.GetHashCode(this.fifth));
    }

    [DebuggerHidden]
    public override string ToString() {
        // The array length and slot indexes are looked up; every placeholder in the format string
        // must fall within that length, or string.Format throws FormatException.
        object[] args = new object[ResourceArrays.GetInt32(4)];
        args[ResourceArrays.GetInt32(0)] = (this.first != null) ? this.first.ToString() : null;
        args[ResourceArrays.GetInt32(1)] = (this.second != null) ? this.second.ToString() : null;
        args[ResourceArrays.GetInt32(5)] = (this.third != null) ? this.third.ToString() : null;
        args[ResourceArrays.GetInt32(6)] = (this.fourth != null) ? this.fourth.ToString() : null;
        args[ResourceArrays.GetInt32(7)] = (this.fifth != null) ? this.fifth.ToString() : null;
        return string.Format(null, ResourceStrings.LookupString(10822), args);
    }
}
