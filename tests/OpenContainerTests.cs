/*
 * Tests the open-container screen: products from the synced nomenclature, a scanned marking code
 * checked after the debounce delay, and registration of the code for the chosen product.
 * OpenScreen gives each test a Front with two synced products and an initialized screen, and each
 * test disposes both.
 */
using Brarovo.Front.Api.KzAlcoholPlugin.Resources;
using Brarovo.Front.Api.KzAlcoholPlugin.Services;
using Brarovo.Front.Api.KzAlcoholPlugin.Ui.ViewModels;
using Xunit;

namespace Brarovo.Front.Api.KzAlcoholPlugin.Tests;

public class OpenContainerTests
{
    private static (Front Front, OpenContainerViewModel Screen) OpenScreen()
    {
        var front = new Front();
        front.AddProduct("Porter");
        front.AddProduct("Stout");
        front.Get<INomenclatureSyncCoordinator>().TrySynchronize();
        var screen = front.CreateOpenContainerScreen();
        screen.InitializeCommand.Execute(null);
        return (front, screen);
    }

    [Fact]
    public void ScannedCodeIsCheckedAndRegisteredForTheChosenProduct()
    {
        var (front, screen) = OpenScreen();
        using var _ = front;
        using var __ = screen;
        var wentBack = false;
        screen.NavigateBackRequested = () => wentBack = true;
        Assert.Equal(new[] { "Porter", "Stout" }, screen.Products.Select(product => product.Name).OrderBy(name => name));

        // The trailing line break is dropped, and the code is not valid until the debounce has
        // run.
        front.Host.Scan("CODE-1\r\n");
        Assert.Equal("CODE-1", screen.MarkingCode);
        Assert.False(screen.IsMarkingCodeValid);

        // 600 ms outlasts the 400 ms debounce set by CreateOpenContainerScreen, so the check runs
        // on this thread's dispatcher.
        Front.PumpDispatcher(TimeSpan.FromMilliseconds(600));
        Assert.True(screen.IsMarkingCodeValid);
        Assert.Equal(PluginResources.MarkingCodeValid, screen.StatusMessage);
        // A valid code is not enough to open; a product must be chosen first.
        Assert.False(screen.OpenContainerCommand.CanExecute(null));

        var stout = screen.Products.Single(product => product.Name == "Stout");
        screen.SelectProductCommand.Execute(stout);
        Assert.True(stout.IsSelected);
        screen.OpenContainerCommand.Execute(null);

        Assert.True(wentBack);
        Assert.Equal(stout.ProductId, front.Get<IKzAlcoholService>().FindOpenedContainerByMarkingCode("CODE-1").ProductId);
    }

    [Fact]
    public void AlreadyRegisteredCodeIsRefused()
    {
        var (front, screen) = OpenScreen();
        using var _ = front;
        using var __ = screen;
        // Registered for another product before the scan, so the check finds the code taken.
        front.Get<IKzAlcoholService>().RegisterOpenedContainer(Guid.NewGuid(), "CODE-1");

        front.Host.Scan("CODE-1");
        Front.PumpDispatcher(TimeSpan.FromMilliseconds(600));

        Assert.Equal(PluginResources.MarkingCodeAlreadyRegistered, screen.StatusMessage);
        Assert.False(screen.IsMarkingCodeValid);
    }

    [Fact]
    public void SearchNarrowsTheProducts()
    {
        var (front, screen) = OpenScreen();
        using var _ = front;
        using var __ = screen;

        // Lower-case text still finds Stout.
        screen.SearchText = "sto";
        Assert.Equal("Stout", Assert.Single(screen.Products).Name);

        screen.SearchText = "lager";
        Assert.Empty(screen.Products);
        // No match empties the list and sets NoSearchResults.
        Assert.True(screen.NoSearchResults);
    }
}
