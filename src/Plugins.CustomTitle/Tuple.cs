using System.Collections.Generic;
using System.Diagnostics;

/// <summary>
/// Represents strongly typed tuple
/// </summary>
/// <typeparam name="T0">Type of the first value</typeparam>
/// <typeparam name="T1">Type of the second value</typeparam>
internal sealed class Pair<T0, T1>
{
    #region public

    /// <summary>
    /// Constructor that sets tuple parameters.
    /// </summary>
    [DebuggerHidden]
    public Pair(T0 val0, T1 val1)
    {
        First = val0;
        Second = val1;
    }

    /// <summary>
    /// First value of the tuple.
    /// </summary>
    public T0 First { get; }

    /// <summary>
    /// Second value of the tuple.
    /// </summary>
    public T1 Second { get; }

    /// <inheritdoc />
    [DebuggerHidden]
    public override bool Equals(object? obj)
    {
        // A null argument or an object of any other type yields a null here, which makes the
        // method return false below.
        var other = obj as Pair<T0, T1>;
        // Covers the same instance and skips the element comparisons.
        if (ReferenceEquals(this, other))
        {
            return true;
        }

        // Elements are compared with the default comparer of each type, so two null values count
        // as equal.
        return other != null
            && EqualityComparer<T0>.Default.Equals(First, other.First)
            && EqualityComparer<T1>.Default.Equals(Second, other.Second);
    }

    /// <inheritdoc />
    [DebuggerHidden]
    public override int GetHashCode()
    {
        // Null elements hash as 0. For example, hashes 5 and 7 give (23 + 5) * 23 + 7 = 651. Large
        // hashes can overflow, which only wraps around in the default unchecked context.
        return (1 * 23 + (First == null ? 0 : First.GetHashCode())) * 23 + (Second == null ? 0 : Second.GetHashCode());
    }

    /// <inheritdoc />
    [DebuggerHidden]
    public override string ToString()
    {
        // Null elements are formatted as empty text, so a pair of null and 3 prints as "(, 3)".
        return string.Format(null, "({0}, {1})", First == null ? null : First.ToString(), Second == null ? null : Second.ToString());
    }

    #endregion public
}

/// <summary>
/// Represents strongly typed tuple
/// </summary>
/// <typeparam name="T0">Type of the first value</typeparam>
/// <typeparam name="T1">Type of the second value</typeparam>
/// <typeparam name="T2">Type of the third value</typeparam>
/// <typeparam name="T3">Type of the fourth value</typeparam>
internal sealed class Quadruple<T0, T1, T2, T3>
{
    #region public

    /// <summary>
    /// Constructor that sets all tuple parameters.
    /// </summary>
    [DebuggerHidden]
    public Quadruple(T0 val0, T1 val1, T2 val2, T3 val3)
    {
        First = val0;
        Second = val1;
        Third = val2;
        Fourth = val3;
    }

    /// <summary>
    /// First value of the tuple.
    /// </summary>
    public T0 First { get; }

    /// <summary>
    /// Second value of the tuple.
    /// </summary>
    public T1 Second { get; }

    /// <summary>
    /// Third value of the tuple.
    /// </summary>
    public T2 Third { get; }

    /// <summary>
    /// Fourth value of the tuple.
    /// </summary>
    public T3 Fourth { get; }

    /// <inheritdoc />
    [DebuggerHidden]
    public override bool Equals(object? obj)
    {
        // A null argument or an object of another type gives null, so Equals returns false.
        var other = obj as Quadruple<T0, T1, T2, T3>;
        if (ReferenceEquals(this, other))
        {
            return true;
        }

        return other != null
            && EqualityComparer<T0>.Default.Equals(First, other.First)
            && EqualityComparer<T1>.Default.Equals(Second, other.Second)
            && EqualityComparer<T2>.Default.Equals(Third, other.Third)
            && EqualityComparer<T3>.Default.Equals(Fourth, other.Fourth);
    }

    /// <inheritdoc />
    [DebuggerHidden]
    public override int GetHashCode()
    {
        // Each element is folded in with the same multiply-by-23 step as in Pair, and null
        // elements add 0.
        return (((1 * 23 + (First == null ? 0 : First.GetHashCode())) * 23 + (Second == null ? 0 : Second.GetHashCode())) * 23 + (Third == null ? 0 : Third.GetHashCode())) * 23 + (Fourth == null ? 0 : Fourth.GetHashCode());
    }

    /// <inheritdoc />
    [DebuggerHidden]
    public override string ToString()
    {
        // Null elements are formatted as empty text between the commas.
        return string.Format(null, "({0}, {1}, {2}, {3})", First == null ? null : First.ToString(), Second == null ? null : Second.ToString(), Third == null ? null : Third.ToString(), Fourth == null ? null : Fourth.ToString());
    }

    #endregion public
}
