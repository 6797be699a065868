using ManicTime.Client.Tracker.EventTracking.EventArgs;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using ManicTime.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking;

using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Plugins.FileExplorer;

[DocumentRetreiver(DocumentCacheOption = DocumentCacheOption.None)]
public class FileExplorerRetriever : DocumentRetreiverBase
{
    private const int ClassNotRegistered = unchecked((int)0x80040154);

    protected override bool CheckForProcess(ApplicationInfo application)
    {
        return string.Equals(application.ProcessName, WorkingProcessNames.Explorer, StringComparison.OrdinalIgnoreCase);
    }

    protected override DocumentInfo? GetDocumentInfo(ApplicationInfo application)
    {
        dynamic shell = null;
        try
        {
            var shellType = Type.GetTypeFromProgID("Shell.Application")
                ?? throw new COMException("Shell.Application is not registered.", ClassNotRegistered);
            shell = Activator.CreateInstance(shellType);

            // The Shell's open windows include Internet Explorer ones; the one with the
            // application's window handle is the File Explorer window in front.
            foreach (dynamic window in shell.Windows())
            {
                try
                {
                    if ((nint)(long)window.HWND != application.WindowHandle)
                        continue;

                    string path = window.Document.Folder.Self.Path;
                    if (string.IsNullOrEmpty(path))
                        return null;

                    // "C:\d\plans" gives group "plans" and name "C:\d\plans"; a drive root is its own group.
                    var name = Path.GetFileName(path.TrimEnd('\\'));
                    return new DocumentInfo
                    {
                        DocumentGroupName = string.IsNullOrEmpty(name) ? path : name,
                        DocumentName = path,
                        DocumentType = "Folder"
                    };
                }
                finally
                {
                    Marshal.ReleaseComObject(window);
                }
            }
            return null;
        }
        finally
        {
            if (shell != null)
                Marshal.ReleaseComObject(shell);
        }
    }
}
