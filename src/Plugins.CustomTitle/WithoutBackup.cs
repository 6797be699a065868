/// <summary>Holder of a hidden value: it decodes nothing (see README).</summary>
internal static class WithoutBackup
{
    public const string bd = "";
}
