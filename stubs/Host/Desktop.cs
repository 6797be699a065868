// Stand-in for the Windows desktop: windows with a handle, a title and a UI Automation element tree, read from a JSON file.
using System.IO;
using System.Text.Json;

namespace Host
{
    /// <summary>An element of a window's UI Automation tree; a value makes it offer the value pattern, a description or default action the legacy-accessible one.</summary>
    public class DesktopElement
    {
        public string ControlType { get; set; } = "Pane";
        public string Name { get; set; } = "";
        public string? Value { get; set; }
        public bool Enabled { get; set; } = true;
        public string? Description { get; set; }
        public string? DefaultAction { get; set; }
        public List<DesktopElement> Children { get; set; } = new();
    }

    public class DesktopWindow
    {
        public long Handle { get; set; }
        public string Title { get; set; } = "";
        public DesktopElement Element { get; set; } = new() { ControlType = "Window" };
    }

    public static class Desktop
    {
        public static List<DesktopWindow> Windows { get; set; } = new();

        /// <summary>Reads the desktop file: {"windows": [{"handle", "title", "element": {"controlType", "name", "value", "enabled", "description", "defaultAction", "children"}}]}.</summary>
        public static void Load(string file) =>
            Windows = JsonSerializer.Deserialize<DesktopFile>(File.ReadAllText(file), new JsonSerializerOptions(JsonSerializerDefaults.Web))!.Windows;

        public static DesktopWindow? Find(nint handle) => Windows.FirstOrDefault(w => w.Handle == handle);

        private sealed class DesktopFile
        {
            public List<DesktopWindow> Windows { get; set; } = new();
        }
    }
}
