/// <summary>Holder of hidden strings: it decodes nothing (see README).</summary>
internal static class StringResources
{
    public static string GetString(int index) => "";
}
