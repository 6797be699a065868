/*
 * Immutable two-value holder with value semantics: Equals compares both components through their
 * default equality comparers, GetHashCode folds both component hashes into one value, and ToString
 * formats both through a looked-up format string.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

internal sealed class Pair<T0, T1> {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private readonly T0 first;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private readonly T1 second;
    public T0 First => first;
    public T1 Second => second;

    [DebuggerHidden]
    public Pair(T0 first, T1 second) {
        this.first=first;
        this.second=second;
    }

    [DebuggerHidden]
    public override bool Equals(object obj) {
        Pair<T0, T1> other = obj as Pair<T0, T1>;
        if (ReferenceEquals(this, other)) {
            // An argument of another type, or a Pair with other type arguments, makes the as-cast
            // yield null, so this branch is reached only for the same instance.
            return ResourceArrays.GetInt32(1) != 0;
        }
        if (other != null
            && EqualityComparer<T0>.Default.Equals(this.first, other.first)) {
            return EqualityComparer<T1>.Default.Equals(this.second, other.second);
        }
        return ResourceArrays.GetInt32(0) != 0;
    }

    [DebuggerHidden]
    public override int GetHashCode() {
        // Equal pairs hash alike because each component goes through the same default comparer
        // that Equals uses.
        return ((ResourceArrays.GetInt32(8) * ResourceArrays.GetInt32(3) + EqualityComparer<T0>.Default.GetHashCode(this.first)) * ResourceArrays.GetInt32(3) + EqualityComparer<T1>.Default.GetHashCode(this.second));
    }

    [DebuggerHidden]
    public override string ToString() {
        object[] args = new object[ResourceArrays.GetInt32(5)];
        // A null component becomes a null argument, which string.Format writes as empty text.
        args[ResourceArrays.GetInt32(0)] = (this.first != null) ? this.first.ToString() : null;
        args[ResourceArrays.GetInt32(1)] = (this.second != null) ? this.second.ToString() : null;
        return string.Format(null, ResourceStrings.LookupString(10911), args);
    }
}
