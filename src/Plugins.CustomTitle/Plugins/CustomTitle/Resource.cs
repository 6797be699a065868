using System;

namespace Plugins.CustomTitle
{
    internal static class Resource
    {
        /// <summary>The text of a new rules file: no rules, a comment naming the columns.</summary>
        public static readonly string EmptyRulesFile =
            "# process<TAB>group pattern<TAB>name pattern<TAB>group replacement<TAB>name replacement" + Environment.NewLine;
    }
}
