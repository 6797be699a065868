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

namespace ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking
{
    using ManicTime.Client.Tracker.EventTracking.Handlers.StatusTracking;

    /// <summary>The process whose window is in front.</summary>
    public class ActiveProcess
    {
        public string ProcessName { get; set; }
        public int? ProductMajorPart { get; set; }
    }

    /// <summary>Tells a status of an application window (such as a private browser window), or null when it has none to tell.</summary>
    public interface IApplicationStatusProvider
    {
        ApplicationStatus? GetApplicationStatus(ActiveProcess process, nint windowHandle);
    }
}

namespace ManicTime.Client.Tracker.EventTracking.Handlers.StatusTracking
{
    public enum ApplicationStatus
    {
        NotPrivate,
        Private,
    }

    public enum ApplicationStatusCacheOption
    {
        None,
        Window,
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationStatusProviderAttribute : Attribute
    {
        public ApplicationStatusCacheOption ApplicationStatusCacheOption { get; set; }
    }
}

namespace ManicTime.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking
{
    using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

    /// <summary>Reads a document from a window through UI Automation.</summary>
    public interface IAutomationDocumentRetreiver
    {
        /// <summary>Whether the window's element tree has the layout the retriever reads.</summary>
        bool TestRules(nint windowHandle);

        DocumentInfo GetDocumentFromProcess(nint windowHandle);
    }
}

namespace ManicTime.Client.Tracker.Win
{
    using System.Text;

    /// <summary>Window functions, over the stand-in desktop.</summary>
    public static class WindowsFunctions
    {
        public static int GetWindowTextLength(nint hwnd) => Host.Desktop.Find(hwnd)?.Title?.Length ?? 0;

        /// <summary>Copies at most maxCount - 1 characters of the window's title; returns how many were copied.</summary>
        public static int GetWindowText(nint hwnd, StringBuilder text, int maxCount)
        {
            var title = Host.Desktop.Find(hwnd)?.Title ?? "";
            var copied = title.Substring(0, Math.Min(title.Length, Math.Max(0, maxCount - 1)));
            text.Clear().Append(copied);
            return copied.Length;
        }
    }
}

namespace ManicTime.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking
{
    using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

    /// <summary>A retriever for one program: asks for the document only when the application is that program's.</summary>
    public abstract class DocumentRetreiverBase : IDocumentRetreiver
    {
        public DocumentInfo GetDocument(ApplicationInfo application) => CheckForProcess(application) ? GetDocumentInfo(application) : null;

        protected abstract bool CheckForProcess(ApplicationInfo application);

        /// <summary>The document of an application that passed CheckForProcess, or null.</summary>
        protected abstract DocumentInfo? GetDocumentInfo(ApplicationInfo application);
    }
}

namespace ManicTime.Client.Tracker.EventTracking.EventArgs
{
    /// <summary>Process names of the programs that retrievers know.</summary>
    public static class WorkingProcessNames
    {
        public const string Visio = "VISIO";
        public const string Explorer = "explorer";
    }
}

namespace Finkit.ManicTime.Common.Win32.COM
{
    using System.Dynamic;
    using System.Reflection;
    using System.Runtime.InteropServices;

    public static class MarshalEx
    {
        private const int InvalidClassString = unchecked((int)0x800401F3);

        /// <summary>The running instance of a COM program. COM is not on this machine, so no program is found: this throws as Windows does for a program that is not installed.</summary>
        public static object GetActiveObject(string progId) => throw new COMException($"Invalid class string: {progId}", InvalidClassString);
    }

    public static class ReflectionDynamicWrapperExtension
    {
        /// <summary>A view of a late-bound object whose members read its properties through reflection; a member of a missing object reads as null.</summary>
        public static dynamic GetReflectedProperty(object target) => new ReflectedProperties(target);

        private sealed class ReflectedProperties(object target) : DynamicObject
        {
            public override bool TryGetMember(GetMemberBinder binder, out object? result)
            {
                result = target?.GetType().InvokeMember(binder.Name, BindingFlags.GetProperty, null, target, null);
                return true;
            }
        }
    }
}
