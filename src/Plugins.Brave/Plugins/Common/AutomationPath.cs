using Microsoft.Extensions.Logging;
using UIAComWrapper;

namespace Plugins.Common;

/// <summary>
/// One step of an <see cref="AutomationPath"/>: a child of the element before it, of the control
/// type, for which the predicate holds.
/// </summary>
public class AutomationNodeRule
{
    private readonly Func<AutomationElement, bool>? _predicate;

    public AutomationNodeRule(ControlType controlType, Func<AutomationElement, bool>? predicate = null)
    {
        ControlType = controlType;
        _predicate = predicate;
    }

    public ControlType ControlType { get; }

    public bool Matches(AutomationElement element) =>
        element.Current.ControlType == ControlType && (_predicate == null || _predicate(element));
}

/// <summary>
/// Finds an element of a window by walking its element tree along the rules, and reads the
/// element's value or name.
/// </summary>
public class AutomationPath
{
    private readonly AutomationNodeRule[] _rules;
    private readonly ILogger _logger;
    private readonly bool _enableCaching;
    private readonly Dictionary<nint, AutomationElement> _cache = new();

    public AutomationPath(AutomationNodeRule[] rules, ILogger logger, bool enableCaching)
    {
        _rules = rules;
        _logger = logger;
        _enableCaching = enableCaching;
    }

    public bool TestPath(nint windowHandle) => FindElement(windowHandle) != null;

    /// <summary>The text of the value pattern of the element at the end of the path, or null.</summary>
    public string? GetTextValue(nint windowHandle) =>
        FindElement(windowHandle)?.TryExtractPattern<ValuePattern>(ValuePattern.Pattern)?.Current.Value;

    /// <summary>The name of the element at the end of the path, or null.</summary>
    public string? GetNameValue(nint windowHandle) => FindElement(windowHandle)?.Current.Name;

    private AutomationElement? FindElement(nint windowHandle)
    {
        lock (_cache)
        {
            // The element found last time for this window is tried first, as long as it still
            // fits the last rule.
            if (_enableCaching && _cache.TryGetValue(windowHandle, out var cached))
            {
                try
                {
                    if (_rules[^1].Matches(cached))
                        return cached;
                }
                catch (Exception e)
                {
                    _logger.LogDebug(e, "Cached element is gone.");
                }
                _cache.Remove(windowHandle);
            }

            var window = AutomationElement.FromHandle(windowHandle);
            var element = window == null ? null : Find(window, 0);
            if (element == null)
                _logger.LogDebug("No element on the path.");
            else if (_enableCaching)
                _cache[windowHandle] = element;
            return element;
        }
    }

    // Depth first: a child that fits a rule but leads nowhere gives way to its next sibling.
    private AutomationElement? Find(AutomationElement element, int ruleIndex)
    {
        if (ruleIndex == _rules.Length)
            return element;

        foreach (var child in element.FindAll(TreeScope.Children, Condition.TrueCondition))
        {
            if (_rules[ruleIndex].Matches(child) && Find(child, ruleIndex + 1) is { } found)
                return found;
        }
        return null;
    }
}

public static class AutomationElementExtensions
{
    /// <summary>The element's pattern, or null when the element does not offer it.</summary>
    public static T? TryExtractPattern<T>(this AutomationElement element, AutomationPattern pattern) where T : class =>
        element.TryGetCurrentPattern(pattern, out var patternObject) ? patternObject as T : null;
}
