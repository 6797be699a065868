/// <summary>Holder of hidden values: it decodes nothing (see README).</summary>
internal static class ResourceArrays
{
    public static int GetInt32(int index) => 0;
}

/// <summary>Holder of hidden strings: it decodes nothing (see README).</summary>
internal static class ResourceStrings
{
    public static string LookupString(int index) => "";
}
