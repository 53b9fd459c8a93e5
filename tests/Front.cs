using System.IO;
using System.Windows.Threading;
using Brarovo.Front.Api.KzAlcoholPlugin.Data;
using Brarovo.Front.Api.KzAlcoholPlugin.DependencyInjection;
using Brarovo.Front.Api.KzAlcoholPlugin.Services;
using Brarovo.Front.Api.KzAlcoholPlugin.Ui.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

// PluginContext is static, so the tests take turns with it.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Brarovo.Front.Api.KzAlcoholPlugin.Tests;

/// <summary>
/// Does the Front's part for one test: a stand-in Front on a fresh data folder, set into
/// PluginContext, and the plug-in's own services built on it.
/// </summary>
internal sealed class Front : IDisposable
{
    public Front(bool initializeStorage = true, Action<IServiceCollection> replace = null)
    {
        DataDirectory = Path.Combine(Path.GetTempPath(), "kz-front-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(DataDirectory);
        Host = new StandInFront(DataDirectory).Install();

        var services = new ServiceCollection().UsePluginServices().UseDataServices().UseControllers().UseTelemetryServices();
        replace?.Invoke(services);
        Services = services.BuildServiceProvider(false);
        if (initializeStorage)
            Get<IKzAlcoholPluginStorage>().Initialize();
    }

    public StandInFront Host { get; }
    public string DataDirectory { get; }
    public ServiceProvider Services { get; }

    public T Get<T>() => Services.GetRequiredService<T>();

    public T Create<T>(params object[] arguments) => ActivatorUtilities.CreateInstance<T>(Services, arguments);

    /// <summary>A product on the menu of the given section, else of the host group's own section.</summary>
    public Product AddProduct(string name, string tnVedCode = "2203 00 090 0", RestaurantSection section = null)
    {
        if (section == null && Host.TerminalsGroup.Sections.Count == 0)
            Host.TerminalsGroup.Sections.Add(new RestaurantSection());
        var product = new Product(name, tnVedCode, section ?? (RestaurantSection)Host.TerminalsGroup.Sections[0]);
        Host.Products.Add(product);
        return product;
    }

    /// <summary>The open-container screen with the debounce delay the plug-in registers.</summary>
    public OpenContainerViewModel CreateOpenContainerScreen() =>
        Create<OpenContainerViewModel>(new DispatcherTimerDebouncer(TimeSpan.FromMilliseconds(400)));

    /// <summary>The settings screen made of its panels, as the plug-in's container makes it.</summary>
    public PluginSettingsViewModel CreateSettingsScreen() =>
        Create<PluginSettingsViewModel>(Create<NomenclatureSettingsViewModel>(), Create<DraftAlcoholViewModel>(), Create<TelemetrySettingsViewModel>(),
            (Func<TnVedCodesEditorViewModel>)(() => Create<TnVedCodesEditorViewModel>()));

    public void Dispose()
    {
        Services.Dispose();
        Directory.Delete(DataDirectory, true);
    }

    /// <summary>Runs this thread's dispatcher for the given time, as a UI thread would.</summary>
    public static void PumpDispatcher(TimeSpan time)
    {
        var frame = new DispatcherFrame();
        var timer = new DispatcherTimer { Interval = time };
        timer.Tick += (_, _) => { timer.Stop(); frame.Continue = false; };
        timer.Start();
        Dispatcher.PushFrame(frame);
    }
}
