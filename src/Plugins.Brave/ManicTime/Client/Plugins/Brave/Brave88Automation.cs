using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using ManicTime.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking;
using Microsoft.Extensions.Logging;
using Plugins.Common;
using UIAComWrapper;

namespace ManicTime.Client.Plugins.Brave;

/// <summary>
/// Gets the URL from a Brave (Version 88+) process window.
/// </summary>
public class Brave88Automation : IAutomationDocumentRetreiver
{
    private readonly AutomationPath _mainPath;
    private ILogger<Brave88Automation> logger;

    public Brave88Automation(ILoggerFactory loggerFactory)
    {
        logger = loggerFactory.CreateLogger<Brave88Automation>();
        var path = new[]
        {
            new AutomationNodeRule(ControlType.Pane),
            new AutomationNodeRule(ControlType.Pane),
            new AutomationNodeRule(ControlType.Pane),
            new AutomationNodeRule(ControlType.Pane),
            new AutomationNodeRule(ControlType.Group),
            new AutomationNodeRule(ControlType.Edit),
        };

        _mainPath = new AutomationPath(path, logger, enableCaching: true);
    }

    /// <inheritdoc />
    public bool TestRules(nint windowHandle)
    {
        logger.LogDebug("Testing Rules");
        return _mainPath.TestPath(windowHandle);
    }

    /// <inheritdoc />
    public DocumentInfo GetDocumentFromProcess(nint windowHandle)
    {
        var documentUrl = BrowserHelpers.ParseDocumentUri(_mainPath.GetTextValue(windowHandle));
        if (documentUrl != null)
        {
            return new DocumentInfo()
            {
                DocumentGroupName = documentUrl.Host,
                DocumentName = documentUrl.ToString(),
                DocumentType = "Web Page"
            };
        }

        return null;
    }
}
