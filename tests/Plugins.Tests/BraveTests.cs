using Host;
using ManicTime.Client.Plugins.Brave;
using ManicTime.Client.Tracker.EventTracking.Handlers.StatusTracking;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Plugins.Brave;
using Xunit;

namespace Plugins.Tests;

[Collection("Desktop")]
public class BraveTests
{
    private static DesktopElement Element(string controlType, params DesktopElement[] children) => new() { ControlType = controlType, Children = children.ToList() };

    private static DesktopElement Panes(int count, params DesktopElement[] inner) =>
        count == 0 ? throw new ArgumentException(null, nameof(count)) : Element("Pane", count == 1 ? inner : [Panes(count - 1, inner)]);

    private static DesktopElement AddressBox(string address) => new() { ControlType = "Edit", Value = address };

    private static DesktopWindow Window(long handle, string title, string name, params DesktopElement[] children) =>
        new() { Handle = handle, Title = title, Element = new DesktopElement { ControlType = "Window", Name = name, Children = children.ToList() } };

    public BraveTests() => Desktop.Windows =
    [
        // Brave 88 to 115; the first pane leads nowhere, so the path goes on through its sibling.
        Window(1, "Docs - Brave", "Docs - Brave", Panes(3, Element("Pane", Element("Button")), Element("Pane", Element("Group", AddressBox("https://example.com/docs?id=7"))))),
        // Brave 116 and later: the address box sits in a tool bar.
        Window(2, "News - Brave", "News - Brave", Panes(4, Element("ToolBar", Element("Group", AddressBox("https://news.example.org/today"))))),
        Window(3, "Settings - Brave", "Settings - Brave", Panes(2, Element("Document"))),
        Window(4, "Private - Brave", "Private - Brave"),
        Window(5, "Page - Brave", "Page - Brave - Work"),
    ];

    [Fact]
    public void Registration_EachRetrieverAndStatusProviderOnce()
    {
        using var host = new TestHost();
        var services = host.Loader.Plugins.Single(p => p.Assembly.GetName().Name == "Plugins.Brave").Services;
        Assert.Equal(new[] { typeof(Brave88UrlRetreiver), typeof(Brave116UrlRetreiver), typeof(BraveApplicationStatusProvider) }, services.Select(s => s.ImplementationType));
    }

    [Fact]
    public void Document_AddressOfTheWindowLayoutOfTheVersion()
    {
        using var host = new TestHost();
        var page = host.Document("brave", "Docs - Brave", majorVersion: 100, handle: 1)!;
        Assert.Equal(("example.com", "https://example.com/docs?id=7", "Web Page"), (page.DocumentGroupName, page.DocumentName, page.DocumentType));
        Assert.Equal("https://news.example.org/today", host.Document("Brave", "News - Brave", majorVersion: 120, handle: 2)!.DocumentName);

        Assert.Null(host.Document("brave", "Docs - Brave", majorVersion: 120, handle: 1));
        Assert.Null(host.Document("brave", "News - Brave", majorVersion: 100, handle: 2));
        Assert.Null(host.Document("brave", "Settings - Brave", majorVersion: 100, handle: 3));
        Assert.Null(host.Document("brave", "Docs - Brave", majorVersion: 80, handle: 1));
        Assert.Null(host.Document("chrome", "Docs - Brave", majorVersion: 100, handle: 1));
    }

    [Fact]
    public void Status_PrivateWindowBeforeVersion88()
    {
        using var host = new TestHost();
        ApplicationStatus? Status(string process, int? version, nint handle) =>
            host.Loader.GetApplicationStatus(new ActiveProcess { ProcessName = process, ProductMajorPart = version }, handle);

        Assert.Equal(ApplicationStatus.Private, Status("brave", 80, 4));
        Assert.Equal(ApplicationStatus.NotPrivate, Status("brave", 80, 5));
        Assert.Equal(ApplicationStatus.NotPrivate, Status("brave", 80, 99));
        Assert.Null(Status("brave", 100, 4));
        Assert.Null(Status("firefox", 80, 4));
    }
}
