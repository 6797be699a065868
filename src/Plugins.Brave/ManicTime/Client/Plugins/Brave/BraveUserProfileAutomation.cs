using ManicTime.Client.Tracker.Win;
using Microsoft.Extensions.Logging;
using Plugins.Common;
using UIAComWrapper;

namespace ManicTime.Client.Plugins.Brave;

/// <summary>
/// Gets the user profile from a Brave (Version 88+) process window.
/// </summary>
public class BraveUserProfileAutomation
{
    private readonly ILogger<BraveUserProfileAutomation> logger;

    public BraveUserProfileAutomation(ILoggerFactory loggerFactory)
    {
        logger = loggerFactory.CreateLogger<BraveUserProfileAutomation>();
    }

    AutomationPath GenerateMainPath(string user)
    {
        var path = new[]
        {
            new AutomationNodeRule(ControlType.Pane),
            new AutomationNodeRule(ControlType.Pane),
            new AutomationNodeRule(ControlType.Pane),
            new AutomationNodeRule(ControlType.Pane),
            new AutomationNodeRule(ControlType.Button,
                el => el.Current.IsEnabled &&
                      el.Current.Name == user &&
                      el.TryExtractPattern<LegacyIAccessiblePattern>(LegacyIAccessiblePattern.Pattern).Current.Description == "" &&
                      el.TryExtractPattern<LegacyIAccessiblePattern>(LegacyIAccessiblePattern.Pattern).Current.DefaultAction != "")
        };

        return new AutomationPath(path, logger, enableCaching: true);
    }

    public bool TestRules(nint windowHandle, string user)
    {
        logger.LogDebug("Testing Rules");
        return GenerateMainPath(user).TestPath(windowHandle);
    }

    public string GetUserProfile(nint windowHandle, string user)
    {
        return GenerateMainPath(user).GetNameValue(windowHandle);
    }
}
