/*
 * Tests the plug-in's SQLite store: a fresh Initialize builds schema version 4, a second
 * Initialize keeps data and reports nothing, and a file that is not a database is set aside before
 * a new store is made. The first test also checks the generic TableExists helper on an entity
 * whose table name is left unset.
 */
using LinqToDB.Data;
using System.IO;
using Brarovo.Front.Api.KzAlcoholPlugin.Data;
using Brarovo.Front.Api.KzAlcoholPlugin.Extensions;
using Brarovo.Front.Api.KzAlcoholPlugin.Services;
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
        Assert.True(context.TableExists("NomenclatureSyncState"));
        Assert.True(context.IndexExists("UX_OpenedContainers_MarkingCode"));
        var columns = context.Query<string>("SELECT name FROM pragma_table_info('OpenedContainers')").ToList();
        Assert.Subset(new HashSet<string>(columns), new HashSet<string> { "OrderNumber", "FirstFiscalReceiptNumber", "FirstFiscalizedAt", "ReservedAt" });

        context.CreateTable<UnnamedTable>();
        Assert.True(context.TableExists<UnnamedTable>());
    }

    /// <summary>An entity whose table attribute gives no name.</summary>
    [LinqToDB.Mapping.Table]
    private sealed class UnnamedTable
    {
        [LinqToDB.Mapping.Column]
        public int Id { get; set; }
    }

    [Fact]
    public void SecondInitializeKeepsTheStoreAsItWas()
    {
        using var front = new Front();
        var storage = front.Get<IKzAlcoholPluginStorage>();
        front.Get<IKzAlcoholService>().RegisterOpenedContainer(Guid.NewGuid(), "CODE-1");

        storage.Initialize();

        Assert.Equal(4, storage.GetCurrentDbVersion());
        Assert.Single(storage.GetOpenedContainers());
        // No host messages means the second Initialize raised no notice.
        Assert.Empty(front.Host.Messages);
    }

    [Fact]
    public void CorruptedFileIsBackedUpAndAFreshStoreMade()
    {
        // Storage is not initialized here, so the broken file is in place before the first
        // Initialize.
        using var front = new Front(initializeStorage: false);
        File.WriteAllText(Path.Combine(front.DataDirectory, "KzAlcoholMarkingPluginStorage.sqlite"), "not a database at all, just some text");
        var storage = front.Get<IKzAlcoholPluginStorage>();

        storage.Initialize();

        // Exactly one backup with the .corrupted extension holds the old bytes unchanged.
        var backup = Assert.Single(Directory.GetFiles(front.DataDirectory, "*.corrupted"));
        Assert.Equal("not a database at all, just some text", File.ReadAllText(backup));
        Assert.True(storage.IsStorageAvailable);
        Assert.Equal(4, storage.GetCurrentDbVersion());
    }
}
