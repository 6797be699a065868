using System;
using System.Collections.Generic;

/// <summary>
/// Immutable two-value holder with the same equality, hashing and text rules as the five-value one.
/// </summary>
internal sealed class Pair<T0, T1> {
    [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)] private readonly T0 first;
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)] private readonly T1 second;
    public T0 First => first;
    public T1 Second => second;

    [global::System.Diagnostics.DebuggerHidden]
    public Pair(T0 first, T1 second) {
        this.first=first;
        this.second=second;
    }

    [global::System.Diagnostics.DebuggerHidden]
    public override global::System.Boolean Equals(object obj) {
        // Any non-Pair or differently typed Pair becomes null here and compares unequal.
        global::Pair<T0, T1> other = obj as global::Pair<T0, T1>;
        if ((object)this == (object)other) {
            return ResourceArrays.GetInt32(1) != 0;
        }
        // The second field is compared only when the first already matches.
        if (other != null
            && global::System.Collections.Generic.EqualityComparer<T0>.Default.Equals(this.first, other.first)) {
            return global::System.Collections.Generic.EqualityComparer<T1>.Default.Equals(this.second, other.second);
        }
        return ResourceArrays.GetInt32(0) != 0;
    }

    [global::System.Diagnostics.DebuggerHidden]
    public override global::System.Int32 GetHashCode() {
        // The seed differs from the five-value holder's, while the multiplier is shared; field
        // order affects the result.
        return ((ResourceArrays.GetInt32(8) * ResourceArrays.GetInt32(3) + global::System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(this.first)) * ResourceArrays.GetInt32(3) + global::System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(this.second));
    }

    [global::System.Diagnostics.DebuggerHidden]
    public override global::System.String ToString() {
        object[] args = new object[ResourceArrays.GetInt32(5)];
        // Null fields become null arguments, rendered as empty text by String.Format.
        args[ResourceArrays.GetInt32(0)] = ((object)this.first != null) ? this.first.ToString() : null;
        args[ResourceArrays.GetInt32(1)] = ((object)this.second != null) ? this.second.ToString() : null;
        return global::System.String.Format((global::System.IFormatProvider)null, ResourceStrings.LookupString(10911), args);
    }
}
