using System.IO;
using Brarovo.Front.Api.KzAlcoholPlugin.Data;
using Brarovo.Front.Api.KzAlcoholPlugin.Extensions;
using Xunit;

namespace Brarovo.Front.Api.KzAlcoholPlugin.Tests;

public class StorageTests
{
    [Fact]
    public void InitializeCreatesTheStoreAtVersionFour()
    {
        using var front = new Front();
        var storage = front.Get<IKzAlcoholPluginStorage>();

        Assert.True(storage.IsStorageAvailable);
        Assert.True(File.Exists(Path.Combine(front.DataDirectory, "KzAlcoholMarkingPluginStorage.sqlite")));
        Assert.Equal(4, storage.GetCurrentDbVersion());
        using var context = ((KzAlcoholPluginStorage)storage).GetDataContext();
        Assert.True(context.TableExists("MenuItemProductInfo"));
        Assert.True(context.TableExists("OpenedContainers"));
        Assert.True(context.TableExists("NomenclatureSyncState"));
        Assert.True(context.IndexExists("UX_OpenedContainers_MarkingCode"));
    }
}
