// Stand-in for the host application's tracker types: the application in front, documents and their retrievers.
namespace ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking
{
    /// <summary>The application whose window is in front.</summary>
    public class ApplicationInfo
    {
        public string ProcessName { get; set; }
        public int? ProductMajorPart { get; set; }
        public int? ProcessId { get; set; }
        public nint WindowHandle { get; set; }
        public string WindowTitle { get; set; }
    }

    /// <summary>The document an application shows.</summary>
    public class DocumentInfo
    {
        public string DocumentGroupName { get; set; }
        public string DocumentName { get; set; }
        public string DocumentType { get; set; }
    }

    /// <summary>Tells the document of an application, or null when it does not know it.</summary>
    public interface IDocumentRetreiver
    {
        DocumentInfo GetDocument(ApplicationInfo application);
    }

    public enum DocumentCacheOption
    {
        None,
        Page,
        UsePersistentDatabaseCache,
    }

    /// <summary>How the host caches a retriever's documents, and where it calls it among the others (lowest first).</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DocumentRetreiverAttribute : Attribute
    {
        public DocumentCacheOption DocumentCacheOption { get; set; }
        public int CallOrder { get; set; }
    }
}
