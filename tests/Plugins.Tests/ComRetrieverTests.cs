using System.Runtime.InteropServices;
using Xunit;

namespace Plugins.Tests;

/// <summary>Visio and File Explorer are reached through COM, which this machine does not have.</summary>
public class ComRetrieverTests
{
    [Fact]
    public void Registration_BothRetrieversThroughTheLoader()
    {
        using var host = new TestHost();
        Assert.Equal("VisioRetriever", host.Loader.Plugins.Single(p => p.Assembly.GetName().Name == "Plugins.Visio").Services.Single().ImplementationType!.Name);
        Assert.Equal("FileExplorerRetriever", host.Loader.Plugins.Single(p => p.Assembly.GetName().Name == "Plugins.FileExplorer").Services.Single().ImplementationType!.Name);
    }

    [Fact]
    public void OtherProcesses_AreNotAskedThroughCom()
    {
        using var host = new TestHost();
        Assert.Null(host.Document("WINWORD", "plan.vsdx - Visio"));
        Assert.Null(host.Document("explorer64", "Documents"));
    }

    [Fact]
    public void WithoutTheProgram_TheComErrorReachesTheHost()
    {
        using var host = new TestHost();
        Assert.Equal(unchecked((int)0x800401F3), Assert.Throws<COMException>(() => host.Document("visio", "plan.vsdx - Visio")).ErrorCode);
        Assert.Equal(unchecked((int)0x80040154), Assert.Throws<COMException>(() => host.Document("Explorer", "Documents")).ErrorCode);
    }
}
