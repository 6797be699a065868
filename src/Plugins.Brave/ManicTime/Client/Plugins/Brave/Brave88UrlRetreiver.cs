using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Microsoft.Extensions.Logging;

namespace ManicTime.Client.Plugins.Brave;

/// <summary>
/// Retreives documents from Brave (Version 88+) using UI Automation.
/// </summary>
[DocumentRetreiverAttribute(DocumentCacheOption = DocumentCacheOption.Page, CallOrder = 3)]
public class Brave88UrlRetreiver : IDocumentRetreiver
{
    private Brave88Automation brave;
    private readonly ILogger<Brave88UrlRetreiver> logger;

    /// <summary>
    /// Initializes the retreiver.
    /// </summary>
    public Brave88UrlRetreiver(ILoggerFactory loggerFactory)
    {
        logger = loggerFactory.CreateLogger<Brave88UrlRetreiver>();
        brave = new Brave88Automation(loggerFactory);
    }

    /// <inheritdoc />
    public DocumentInfo GetDocument(ApplicationInfo application)
    {
        if (IsBrave(application.ProcessName, application.ProductMajorPart, application.WindowTitle))
        {
            try
            {
                return brave.GetDocumentFromProcess(application.WindowHandle);
            }
            catch (Exception e)
            {
                logger.LogError(e, "Failed to get document from active process.");
            }
        }

        return null;
    }

    private static bool IsBrave(string processName, int? productMajorPart, string windowTitle)
    {
        return processName is not null &&
                   BrowserHelpers.IsBraveProcess(processName) &&
                   productMajorPart is >= 88 and < 116;
    }
}
