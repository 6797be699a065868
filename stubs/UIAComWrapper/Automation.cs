// Stand-in for UIAComWrapper (not served): UI Automation elements and patterns over the stand-in desktop (Host.Desktop).
using Host;

namespace UIAComWrapper
{
    public sealed class ControlType
    {
        public static readonly ControlType Pane = new("Pane");
        public static readonly ControlType Group = new("Group");
        public static readonly ControlType ToolBar = new("ToolBar");
        public static readonly ControlType Edit = new("Edit");
        public static readonly ControlType Button = new("Button");
        private static readonly ControlType[] All = [Pane, Group, ToolBar, Edit, Button];

        private ControlType(string programmaticName) => ProgrammaticName = programmaticName;

        public string ProgrammaticName { get; }

        internal static ControlType FromName(string name) =>
            All.FirstOrDefault(t => string.Equals(t.ProgrammaticName, name, StringComparison.OrdinalIgnoreCase)) ?? new ControlType(name);
    }

    public enum TreeScope
    {
        Children,
    }

    public sealed class Condition
    {
        public static readonly Condition TrueCondition = new();
    }

    public sealed class AutomationPattern
    {
    }

    public sealed class AutomationElementInformation
    {
        private readonly DesktopElement element;

        internal AutomationElementInformation(DesktopElement element) => this.element = element;

        public string Name => element.Name;
        public bool IsEnabled => element.Enabled;
        public ControlType ControlType => ControlType.FromName(element.ControlType);
    }

    public sealed class AutomationElement
    {
        private readonly DesktopElement element;

        private AutomationElement(DesktopElement element)
        {
            this.element = element;
            Current = new AutomationElementInformation(element);
        }

        public AutomationElementInformation Current { get; }

        /// <summary>The element of the window, or null when no window has the handle.</summary>
        public static AutomationElement? FromHandle(nint hwnd) => Desktop.Find(hwnd) is { } window ? new AutomationElement(window.Element) : null;

        public AutomationElement[] FindAll(TreeScope scope, Condition condition) => element.Children.Select(c => new AutomationElement(c)).ToArray();

        public bool TryGetCurrentPattern(AutomationPattern pattern, out object patternObject)
        {
            patternObject = pattern == ValuePattern.Pattern && element.Value != null ? new ValuePattern(element)
                : pattern == LegacyIAccessiblePattern.Pattern && (element.Description != null || element.DefaultAction != null) ? new LegacyIAccessiblePattern(element)
                : null!;
            return patternObject != null;
        }
    }

    public sealed class ValuePattern
    {
        public static readonly AutomationPattern Pattern = new();

        internal ValuePattern(DesktopElement element) => Current = new ValuePatternInformation(element.Value!);

        public ValuePatternInformation Current { get; }

        public sealed record ValuePatternInformation(string Value);
    }

    public sealed class LegacyIAccessiblePattern
    {
        public static readonly AutomationPattern Pattern = new();

        internal LegacyIAccessiblePattern(DesktopElement element) =>
            Current = new LegacyIAccessiblePatternInformation(element.Description ?? "", element.DefaultAction ?? "");

        public LegacyIAccessiblePatternInformation Current { get; }

        public sealed record LegacyIAccessiblePatternInformation(string Description, string DefaultAction);
    }
}
