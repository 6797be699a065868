using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Microsoft.Extensions.Logging;

namespace Plugins.Brave;

/// <summary>
/// Retreives documents from Brave (Version 116+) using UI Automation.
/// </summary>
[DocumentRetreiverAttribute(DocumentCacheOption = DocumentCacheOption.Page, CallOrder = 3)]
public class Brave116UrlRetreiver : IDocumentRetreiver
{
    private readonly ILogger<Brave116UrlRetreiver> _logger;
    private readonly Brave116Automation _brave;

    /// <summary>
    /// Initializes the retreiver.
    /// </summary>
    public Brave116UrlRetreiver(ILoggerFactory loggerFactory)
    {
        _logger = loggerFactory.CreateLogger<Brave116UrlRetreiver>();
        _brave = new Brave116Automation(loggerFactory);
    }

    /// <inheritdoc />
    public DocumentInfo GetDocument(ApplicationInfo application)
    {
        if (IsBrave(application.ProcessName, application.ProductMajorPart, application.WindowTitle))
        {
            try
            {
                return _brave.GetDocumentFromProcess(application.WindowHandle);
            }
            catch (Exception e)
            {
                _logger.LogError(e, $"Failed to get document from active process.");
            }
        }

        return null;
    }

    private static bool IsBrave(string processName, int? productMajorPart, string windowTitle)
    {
        return processName is not null &&
               BrowserHelpers.IsBraveProcess(processName) && 
               productMajorPart >= 116;
    }
}
