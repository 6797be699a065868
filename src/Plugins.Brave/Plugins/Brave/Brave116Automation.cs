using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using ManicTime.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking;
using Microsoft.Extensions.Logging;
using Plugins.Common;
using UIAComWrapper;

namespace Plugins.Brave;

/// <summary>
/// Gets the URL from a Brave (Version 116+) process window, whose address box sits in a tool bar.
/// </summary>
public class Brave116Automation : IAutomationDocumentRetreiver
{
    private readonly AutomationPath _mainPath;
    private readonly ILogger<Brave116Automation> _logger;

    public Brave116Automation(ILoggerFactory loggerFactory)
    {
        _logger = loggerFactory.CreateLogger<Brave116Automation>();
        var path = new[]
        {
            new AutomationNodeRule(ControlType.Pane),
            new AutomationNodeRule(ControlType.Pane),
            new AutomationNodeRule(ControlType.Pane),
            new AutomationNodeRule(ControlType.Pane),
            new AutomationNodeRule(ControlType.ToolBar),
            new AutomationNodeRule(ControlType.Group),
            new AutomationNodeRule(ControlType.Edit),
        };

        _mainPath = new AutomationPath(path, _logger, enableCaching: true);
    }

    /// <inheritdoc />
    public bool TestRules(nint windowHandle)
    {
        _logger.LogDebug("Testing Rules");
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
