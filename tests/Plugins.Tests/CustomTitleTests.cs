using System.Text;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using Microsoft.Extensions.DependencyInjection;
using OpenMcdf;
using Plugins.CustomTitle;
using Xunit;

namespace Plugins.Tests;

// One at a time: the common rules file and the jump-list folder are shared by the whole test run.
[Collection("CustomTitle")]
public class CustomTitleTests
{
    private const string Plugin = "Plugins.CustomTitle";
    private static readonly string JumpListFolder = Path.Combine(Path.GetTempPath(), "plugins-tests-config", "Microsoft", "Windows", "Recent", "AutomaticDestinations");

    static CustomTitleTests() => Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Path.GetTempPath(), "plugins-tests-config"));

    private static string LocalRules(TestHost host) => Path.Combine(host.ContentDir(Plugin), "CustomTitleLocal.ini");

    private static void WriteRules(string path, params string[] lines) => File.WriteAllText(path, string.Join(Environment.NewLine, lines) + Environment.NewLine);

    [Fact]
    public void PluginStart_CreatesLocalRulesFile_AppliesAndFollowsJumpListSetting()
    {
        using var host = new TestHost(new { DocumentScraperJumpListEnabled = true });
        var plugin = Assert.Single(host.Loader.Plugins, p => p.Assembly.GetName().Name == Plugin);
        Assert.IsType<CustomTitlePlugin>(Assert.Single(plugin.Instances));
        Assert.StartsWith("#", File.ReadAllText(LocalRules(host)));

        var jumpList = host.Loader.Services.GetRequiredService<JumpListRecentFileRetriever>();
        Assert.True(jumpList.IsEnabled);
        host.Settings.Set("DocumentScraperJumpListEnabled", false);
        Assert.False(jumpList.IsEnabled);
    }

    [Fact]
    public void Document_FromRulesOfCommonAndLocalFiles()
    {
        var common = Path.Combine(AppContext.BaseDirectory, "CustomTitle.ini");
        WriteRules(common, "editor\t(.+) - Editor", "notepad\t(.+) - Common");
        try
        {
            using var host = new TestHost();
            WriteRules(LocalRules(host),
                "# notepad\t(.+) - Notepad",
                "notepad\t(.+) - Notepad\t\t[$1]",
                "notepad\t^(\\w+): (.+)$\t^\\w+: (.+)$",
                "viewer\tView (\\d+)\tView (\\d+)\tgroup $1\tpage $1",
                "notepad no tab here");

            Assert.Equal(("[a.txt]", "[a.txt]"), Names(host.Document("notepad", "a.txt - Notepad")));
            Assert.Equal(("proj", "notes.md"), Names(host.Document("Notepad", "proj: notes.md")));
            Assert.Equal(("group 7", "page 7"), Names(host.Document("viewer", "View 7")));
            Assert.Equal(("b.txt", "b.txt"), Names(host.Document("editor", "b.txt - Editor")));
            Assert.Equal(("c", "c"), Names(host.Document("notepad", "c - Common")));
            Assert.Null(host.Document("notepad", "no rule matches this"));
            Assert.Equal("customTitle", host.Document("viewer", "View 8")!.DocumentType);
        }
        finally
        {
            File.Delete(common);
        }
    }

    [Fact]
    public void Document_IsCachedPerWindow_AndRulesReloadWhenLocalFileChanges()
    {
        using var host = new TestHost();
        WriteRules(LocalRules(host), "notepad\t(.+) - Notepad");
        Assert.Equal("a.txt", host.Document("notepad", "a.txt - Notepad")!.DocumentName);

        WriteRules(LocalRules(host), "notepad\t(.+) - Notepad\t\tnew $1");
        // The window still showing the same title keeps its document.
        Assert.Equal("a.txt", host.Document("notepad", "a.txt - Notepad")!.DocumentName);
        Assert.True(SpinWait.SpinUntil(() => host.Document("notepad", $"b{Environment.TickCount64}.txt - Notepad")!.DocumentName.StartsWith("new "), 5000));
    }

    [Fact]
    public void Dispose_StopsWatchingTheRulesFile()
    {
        var host = new TestHost();
        WriteRules(LocalRules(host), "notepad\t(.+) - Notepad");
        var retriever = host.Loader.Services.GetRequiredService<CustomTitleRetreiver>();
        Assert.NotNull(host.Document("notepad", "a - Notepad"));
        host.Loader.Dispose();

        WriteRules(LocalRules(host), "notepad\t(.+) - Notepad\t\tnew $1");
        Thread.Sleep(500);
        var application = new ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking.ApplicationInfo { ProcessName = "notepad", WindowTitle = "b - Notepad", ProcessId = 1 };
        Assert.Equal("b", retriever.GetDocument(application).DocumentName);
        Directory.Delete(host.DataDir, true);
    }

    [Fact]
    public void JumpList_NamesTheMostRecentFileOfTheGroupName()
    {
        using var host = new TestHost(new { DocumentScraperJumpListEnabled = true });
        WriteRules(LocalRules(host), "winword\t(.+) - Word");
        WriteJumpList("a.automaticDestinations-ms",
            (@"C:\old\report.docx", new DateTime(2026, 1, 1)),
            (@"C:\new\report.docx", new DateTime(2026, 6, 1)),
            (@"C:\other\memo.docx", new DateTime(2026, 7, 1)));
        try
        {
            var document = host.Document("winword", "report.docx - Word", processId: 10);
            Assert.Equal(("report.docx", @"C:\new\report.docx"), Names(document));
        }
        finally
        {
            Directory.Delete(JumpListFolder, true);
        }
    }

    [Fact]
    public void JumpList_MissIsAskedAgainUntilTriesAreUsedUp_ThenTheTitleDocumentIsKept()
    {
        using var host = new TestHost(new { DocumentScraperJumpListEnabled = true });
        WriteRules(LocalRules(host), "winword\t(.+) - Word");
        try
        {
            Assert.Equal("late.docx", host.Document("winword", "late.docx - Word", processId: 11)!.DocumentName);
            // The list is written a little after the file opens: the next call finds it.
            WriteJumpList("b.automaticDestinations-ms", (@"C:\d\late.docx", new DateTime(2026, 1, 1)));
            Assert.Equal(@"C:\d\late.docx", host.Document("winword", "late.docx - Word", processId: 11)!.DocumentName);

            for (var i = 0; i < 5; i++)
                Assert.Equal("never.docx", host.Document("winword", "never.docx - Word", processId: 12)!.DocumentName);
            // The tries are used up, so the window keeps that document even once the list names the file.
            WriteJumpList("c.automaticDestinations-ms", (@"C:\d\never.docx", new DateTime(2026, 1, 1)));
            Assert.Equal("never.docx", host.Document("winword", "never.docx - Word", processId: 12)!.DocumentName);
        }
        finally
        {
            Directory.Delete(JumpListFolder, true);
        }
    }

    private static (string, string) Names(ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking.DocumentInfo? document) =>
        (document!.DocumentGroupName, document.DocumentName);

    /// <summary>A jump list of the version written since Windows 10: a DestList stream of entries with a path and a last-use time.</summary>
    private static void WriteJumpList(string name, params (string Path, DateTime LastUsed)[] entries)
    {
        Directory.CreateDirectory(JumpListFolder);
        var destList = new MemoryStream();
        var writer = new BinaryWriter(destList);
        writer.Write(4);
        writer.Write(entries.Length);
        writer.Write(new byte[24]);
        foreach (var (path, lastUsed) in entries)
        {
            var entry = new byte[130];
            BitConverter.GetBytes(lastUsed.ToFileTime()).CopyTo(entry, 100);
            BitConverter.GetBytes((ushort)path.Length).CopyTo(entry, 128);
            writer.Write(entry);
            writer.Write(Encoding.Unicode.GetBytes(path));
            writer.Write(0);
        }
        using var root = RootStorage.Create(Path.Combine(JumpListFolder, name));
        using var stream = root.CreateStream("DestList");
        stream.Write(destList.ToArray());
    }
}
