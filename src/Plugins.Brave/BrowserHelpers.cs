using System.Text;
using ManicTime.Client.Tracker.Win;

internal static class BrowserHelpers
{
    public static bool IsBraveProcess(string processName)
    {
        return string.Equals(processName, "Brave", StringComparison.OrdinalIgnoreCase);
    }
    public static Uri ParseDocumentUri(string text)
    {
        if(text is null)
            return null;
        Uri uri;
        try
        {
            if (Uri.TryCreate(text, UriKind.Absolute, out uri) &&
                !string.IsNullOrEmpty(uri.Host))
            {
                return uri;
            }

            if ((text.Contains("http") ||
                text.Contains("https") ||
                text.Contains("localhost")) &&
                Uri.TryCreate("https://" + text, UriKind.Absolute, out uri))
            {
                return uri;
            }
        }
        catch
        {
            return null;
        }
        return uri;
    }

    public static string GetWindowText(nint hwnd)
    {
        var title = new StringBuilder(WindowsFunctions.GetWindowTextLength(hwnd) + 1);
        if (WindowsFunctions.GetWindowText(hwnd, title, title.Capacity) == 0)
        {
            return null;
        }

        return title.ToString();
    }
}
