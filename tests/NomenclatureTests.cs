/*
 * Tests how products added to the Front's host become the plug-in's cached nomenclature. Each test
 * adds products, runs the sync coordinator or the auto-sync scheduler, and reads the cache back
 * through the nomenclature service. Together they fix which products pass, when a sync is skipped,
 * and how the scheduler arms and stops its timer.
 */
using Brarovo.Front.Api.KzAlcoholPlugin.Models;
using Brarovo.Front.Api.KzAlcoholPlugin.Services;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Brarovo.Front.Api.KzAlcoholPlugin.Tests;

public class NomenclatureTests
{
    /// <summary>
    /// Sorted so assertions compare names regardless of the order the service returns them in.
    /// </summary>
    private static string[] Names(Front front) =>
        front.Get<INomenclatureService>().GetNomenclature().Select(item => item.NameOnTap).OrderBy(name => name).ToArray();

    [Fact]
    public void SyncStoresOnlyActiveAlcoholSoldInTheHostGroup()
    {
        using var front = new Front();
        // Written without spaces, yet expected to match the default code; the lemonade's code is
        // not in the list and stays out.
        var porter = front.AddProduct("Porter", "2203000900");
        front.AddProduct("Lemonade", "2202 10 000 0");
        front.AddProduct("Closed keg").IsActive = false;
        front.AddProduct("Other hall keg", section: new RestaurantSection());

        Assert.Equal(1, front.Get<INomenclatureSyncCoordinator>().TrySynchronize());

        var item = Assert.Single(front.Get<INomenclatureService>().GetNomenclature());
        Assert.Equal(porter.Id, item.ProductId);
        Assert.Equal("Porter", item.NameOnTap);
    }

    [Fact]
    public void GroupChangeSyncsAgainAndTheSameGroupDoesNot()
    {
        using var front = new Front();
        front.AddProduct("Porter");
        var coordinator = front.Get<INomenclatureSyncCoordinator>();
        Assert.Equal(1, coordinator.TrySynchronizeIfGroupChanged());

        var stoutHall = new RestaurantSection();
        front.AddProduct("Stout", section: stoutHall);
        // Same group object, so no sync happens and the stout stays out of the cache.
        Assert.Equal(0, coordinator.TrySynchronizeIfGroupChanged());
        Assert.Equal(new[] { "Porter" }, Names(front));

        // The new group's only section is the stout's, so the porter drops out: the cache is
        // replaced, not added to.
        front.Host.TerminalsGroup = new TerminalsGroup { Sections = { stoutHall } };
        Assert.Equal(1, coordinator.TrySynchronizeIfGroupChanged());
        Assert.Equal(new[] { "Stout" }, Names(front));
    }

    [Fact]
    public void SourceWithoutAlcoholLeavesTheCacheAsItWas()
    {
        using var front = new Front();
        var porter = front.AddProduct("Porter");
        var coordinator = front.Get<INomenclatureSyncCoordinator>();
        coordinator.TrySynchronize();

        porter.IsActive = false;

        // A source with no alcohol stores nothing and returns 0, so the earlier item is kept
        // instead of leaving an empty cache.
        Assert.Equal(0, coordinator.TrySynchronize());
        Assert.Equal(new[] { "Porter" }, Names(front));
    }

    /// <summary>
    /// Lets the test fire the callback by hand; Interval null marks a stopped timer and Starts
    /// counts each arming.
    /// </summary>
    private sealed class ManualTimer : ISyncSchedulerTimer
    {
        public TimeSpan? Interval;
        public Action Callback;
        public int Starts;

        public void Start(TimeSpan interval, Action callback)
        {
            Interval = interval;
            Callback = callback;
            Starts++;
        }

        public void Stop() => Interval = null;

        public void Dispose()
        {
        }
    }

    [Fact]
    public void AutoSyncRunsOnTheTimerAndRearmsUntilDisabled()
    {
        var timer = new ManualTimer();
        using var front = new Front(replace: services => services.AddSingleton<ISyncSchedulerTimer>(timer));
        front.AddProduct("Porter");
        front.Get<IPluginSettingsStore>().Update(settings =>
        {
            settings.AutoSyncEnabled = true;
            settings.AutoSyncIntervalMinutes = 5;
        });
        var scheduler = front.Get<INomenclatureAutoSyncScheduler>();
        var synchronized = 0;
        scheduler.Synchronized += (_, _) => synchronized++;

        scheduler.Start();
        // Although 5 minutes were set, the test expects the timer armed for 10.
        Assert.Equal(TimeSpan.FromMinutes(10), timer.Interval);

        // One manual tick syncs once, raises Synchronized and arms the timer again, hence two
        // starts.
        timer.Callback();
        Assert.Equal(1, synchronized);
        Assert.Equal(new[] { "Porter" }, Names(front));
        Assert.Equal(2, timer.Starts);
        Assert.NotNull(timer.Interval);

        // Disabling only stops the timer; it is not armed again.
        scheduler.ApplySettings(new PluginSettings { AutoSyncEnabled = false });
        Assert.Null(timer.Interval);
        Assert.Equal(2, timer.Starts);
    }
}
