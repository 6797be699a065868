using System.Text;
using System.Text.RegularExpressions;
using ManicTime.Client.Tracker.EventTracking.Handlers.StatusTracking;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using ManicTime.Client.Tracker.Win;
using Microsoft.Extensions.Logging;
using UIAComWrapper;

namespace ManicTime.Client.Plugins.Brave;

/// <summary>
/// Detects Brave application status (Private Mode, Guest Profile). 
/// </summary>
[ApplicationStatusProvider(ApplicationStatusCacheOption= ApplicationStatusCacheOption.None)]
public class BraveApplicationStatusProvider : IApplicationStatusProvider
{
    private readonly BraveUserProfileAutomation _profileAutomation;
    private readonly ILogger<BraveApplicationStatusProvider> _logger;

    public BraveApplicationStatusProvider(ILoggerFactory loggerFactory)
    {
        _logger = loggerFactory.CreateLogger<BraveApplicationStatusProvider>();
        _profileAutomation = new BraveUserProfileAutomation(loggerFactory);
    }

    private bool IsFirstLevelFocusedElement(nint handle)
    {
        var focusedElement = AutomationElement.FromHandle(handle);
        if (focusedElement == null || string.IsNullOrEmpty(focusedElement.Current.Name))
        {
            return false;
        }

        try
        {
            return MatchesWindow(handle, focusedElement.Current.Name);
        }
        catch (Exception e)
        {
            _logger.LogError(e, $"Failed to get information about a window.");
        }
        
        return false;
    }

    /// <inheritdoc />
    public ApplicationStatus? GetApplicationStatus(ActiveProcess process, nint windowHandle)
    {
        if (!BrowserHelpers.IsBraveProcess(process.ProcessName))
        {
            return null;
        }

        if (process is { ProductMajorPart: >= 88 })
        {
            /*
            Private sessions may not behave the same since Private Browsing has undocumented changes since version 88.
             */
            return null;
        }
        if (IsFirstLevelFocusedElement(windowHandle))
        {
            return ApplicationStatus.Private;
        }
        return ApplicationStatus.NotPrivate;
    }

    private bool MatchesWindow(nint hwnd, string name)
    {
        var title = GetWindowsName(hwnd);

        if (name.StartsWith(title, StringComparison.OrdinalIgnoreCase) && 
            name.EndsWith("Brave", StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        var match = Regex.Match(name.Substring(title.Length).Trim(), @"^{[^{}]*}");

        return match.Success &&
               IsGuestProfile(
                   hwnd, match.Groups[0].ToString().Trim().TrimStart('{').TrimEnd('}'));
    }

    private bool IsGuestProfile(nint hwnd, string user)
    {
        if (!_profileAutomation.TestRules(hwnd, user))
            return false;
        return _profileAutomation.GetUserProfile(hwnd, user) is null;
    }

    private static string GetWindowsName(nint hwnd)
    {
        var title = new StringBuilder(WindowsFunctions.GetWindowTextLength(hwnd) + 1);
        if (WindowsFunctions.GetWindowText(hwnd, title, title.Capacity) == 0)
        {
            return null;
        }

        return title.ToString();
    }
}
