/*
 * Backs a nomenclature settings screen: it shows the cached nomenclature as a filterable list,
 * runs manual synchronization, and edits the auto-sync switch and interval. Initialize runs a
 * group-change sync on a pool thread, then rebuilds the list with Reload and reads the stored sync
 * settings. Sync-setting changes are written through the settings store and the resulting settings
 * are handed to the scheduler. Text entry and the codes editor are delegated to the view through
 * assignable callbacks. The scheduler's Synchronized event also triggers Reload on the UI thread
 * until Dispose unsubscribes.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Brarovo.Front.Api.KzAlcoholPlugin.Models;
using Brarovo.Front.Api.KzAlcoholPlugin.Resources;
using Brarovo.Front.Api.KzAlcoholPlugin.Services;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Data;
using System.Windows.Threading;

namespace Brarovo.Front.Api.KzAlcoholPlugin.Ui.ViewModels;

internal sealed partial class NomenclatureSettingsViewModel : ObservableObject, IDisposable
{
    private readonly INomenclatureService nomenclatureService;
    private readonly IPluginContextAdapter pluginContext;
    private readonly IPluginSettingsStore settingsStore;
    private readonly INomenclatureAutoSyncScheduler syncScheduler;
    private readonly INomenclatureSyncCoordinator syncCoordinator;
    private readonly ILog logger;
    private readonly Dispatcher uiDispatcher;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasNomenclature))]
    private ObservableCollection<NomenclatureItemViewModel>? nomenclature;

    [ObservableProperty]
    private ICollectionView? nomenclatureView;

    [ObservableProperty]
    private string? searchText;

    [ObservableProperty]
    private bool isSynchronizing;

    [ObservableProperty]
    private bool isAutoSyncEnabled;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(AutoSyncIntervalDescription))]
    private int intervalMinutes = NomenclatureSyncSettings.DefaultIntervalMinutes;

    /// <summary>
    /// The first argument is the initial text and the second is the callback for the entered text;
    /// both callers treat a null result as a cancel.
    /// </summary>
    public Action<string, Action<string>>? ShowKeyboardRequested { get; set; }

    public Action? ShowTnVedCodesEditorRequested { get; set; }

    /// <summary>
    /// False both when the list is still null before the first reload and when it is empty.
    /// </summary>
    public bool HasNomenclature => Nomenclature is { Count: > 0 };

    public string AutoSyncIntervalDescription =>
        string.Format(PluginResources.AutoSyncIntervalFormat, IntervalMinutes);

    public NomenclatureSettingsViewModel(
        INomenclatureService nomenclatureService,
        IPluginContextAdapter pluginContext,
        IPluginSettingsStore settingsStore,
        INomenclatureAutoSyncScheduler syncScheduler,
        INomenclatureSyncCoordinator syncCoordinator,
        ILog logger)
    {
        this.nomenclatureService = nomenclatureService;
        this.pluginContext = pluginContext;
        this.settingsStore = settingsStore;
        this.syncScheduler = syncScheduler;
        this.syncCoordinator = syncCoordinator;
        this.logger = logger;

        // The dispatcher of the constructing thread is captured, so the instance must be created
        // on the UI thread for OnAutoSyncCompleted to marshal there.
        uiDispatcher = Dispatcher.CurrentDispatcher;
        // The scheduler holds a reference to this handler until Dispose removes it.
        syncScheduler.Synchronized += OnAutoSyncCompleted;
    }

    [RelayCommand]
    private async Task Initialize()
    {
        try
        {
            logger.Info("Nomenclature initialization started.");
            IsSynchronizing = true;

            // The sync runs on the thread pool to keep the UI responsive, and its result is
            // ignored. The Reload that follows shows whatever the cache now holds.
            await Task.Run(() => syncCoordinator.TrySynchronizeIfGroupChanged());
            Reload();
            LoadSyncSettings();
            logger.Info($"Nomenclature cache loading completed. Total items: {Nomenclature?.Count}.");
        }
        catch (Exception ex)
        {
            logger.Error("Error during nomenclature initialization.", ex);
        }
        finally
        {
            // Cleared even when the sync or the reload throws, so the busy state does not stick.
            IsSynchronizing = false;
        }
    }

    [RelayCommand]
    private async Task SynchronizeNomenclature()
    {
        try
        {
            logger.Info("Nomenclature sync started by user.");
            IsSynchronizing = true;

            int? result = await Task.Run(() => syncCoordinator.TrySynchronize());

            // A null result means a sync is already running, so the list is left as it is.
            if (result == null)
            {
                pluginContext.AddWarningMessage(
                    PluginResources.SyncAlreadyRunning,
                    PluginResources.PluginName);
                return;
            }

            int total = result.Value;
            logger.Info($"Nomenclature sync completed. Total items: {total}.");

            // A total of zero only changes the message shown; the list is still reloaded below.
            if (total > 0)
                pluginContext.AddNotificationMessage(
                    string.Format(PluginResources.NomenclatureSynchronizationComplete, total),
                    PluginResources.PluginName);
            else
                pluginContext.AddWarningMessage(
                    PluginResources.NomenclatureWasNotFound,
                    PluginResources.PluginName);

            Reload();
        }
        catch (Exception ex)
        {
            logger.Error("Error during nomenclature sync.", ex);
            pluginContext.AddErrorMessage(
                PluginResources.NomenclatureSynchronizationIssue,
                PluginResources.PluginName);
        }
        finally
        {
            IsSynchronizing = false;
        }
    }

    [RelayCommand]
    private void Search()
    {
        try
        {
            ShowKeyboardRequested?.Invoke(SearchText!, value =>
            {
                // A null result is a cancel and leaves the current search text unchanged.
                if (value != null)
                {
                    SearchText = value;
                }
            });
        }
        catch (Exception ex)
        {
            logger.Error("Error during search.", ex);
        }
    }

    [RelayCommand]
    private void ClearSearchText()
    {
        SearchText = string.Empty;
    }

    [RelayCommand]
    private void EditInterval()
    {
        try
        {
            // The callback can run after this try block has exited. For example, the input "abc"
            // fails parsing and shows the min–max range warning, leaving IntervalMinutes
            // unchanged.
            ShowKeyboardRequested?.Invoke(IntervalMinutes.ToString(), result =>
            {
                if (result == null)
                    return;

                if (!int.TryParse(result, out int minutes)
                    || !NomenclatureSyncSettings.IsIntervalValid(minutes))
                {
                    pluginContext.AddWarningMessage(
                        string.Format(PluginResources.AutoSyncIntervalRange,
                            NomenclatureSyncSettings.MinIntervalMinutes,
                            NomenclatureSyncSettings.MaxIntervalMinutes),
                        PluginResources.PluginName);
                    return;
                }

                // Setting this raises a change for AutoSyncIntervalDescription, and the value is
                // then persisted and applied in one step.
                IntervalMinutes = minutes;
                SaveAndApplySyncSettings();
            });
        }
        catch (Exception ex)
        {
            logger.Error("Error during interval editing.", ex);
        }
    }

    [RelayCommand]
    private void SaveAndApplySyncSettings()
    {
        try
        {
            // Update mutates the stored settings and returns them, so the scheduler receives
            // exactly the values that were saved.
            var settings = settingsStore.Update(s =>
            {
                s.AutoSyncEnabled = IsAutoSyncEnabled;
                s.AutoSyncIntervalMinutes = IntervalMinutes;
            });

            syncScheduler.ApplySettings(settings);
        }
        catch (Exception ex)
        {
            // Logged here, since the interval's keyboard callback runs outside EditInterval's
            // try/catch.
            logger.Error("Error during sync settings saving.", ex);
        }
    }

    [RelayCommand]
    private void OpenTnVedCodesEditor()
    {
        try
        {
            ShowTnVedCodesEditorRequested?.Invoke();
        }
        catch (Exception ex)
        {
            logger.Error("Error during TN VED codes editor opening.", ex);
        }
    }

    private void LoadSyncSettings()
    {
        var settings = settingsStore.Load();
        IsAutoSyncEnabled = settings.AutoSyncEnabled;
        // An out-of-range stored value is clamped here, whereas EditInterval rejects it.
        IntervalMinutes = NomenclatureSyncSettings.ClampIntervalMinutes(settings.AutoSyncIntervalMinutes);
    }

    partial void OnSearchTextChanged(string? value)
    {
        // Refresh re-runs FilterNomenclature on every item with the new text. Before the first
        // Reload the view is null and nothing happens.
        NomenclatureView?.Refresh();
    }

    private void Reload()
    {
        var items = nomenclatureService.GetNomenclature()
            .Select(p => new NomenclatureItemViewModel(p.NameOnTap))
            .ToList();

        // Every reload replaces the whole collection, which also raises HasNomenclature.
        Nomenclature = new ObservableCollection<NomenclatureItemViewModel>(items);

        // The view is built over the plain list, not the ObservableCollection, and is recreated on
        // each reload.
        NomenclatureView = CollectionViewSource.GetDefaultView(items);
        // The filter must be attached again because each reload produces a new view.
        NomenclatureView.Filter = FilterNomenclature;
    }

    private bool FilterNomenclature(object item)
    {
        // Objects that are not item view models are hidden.
        if (item is not NomenclatureItemViewModel vm) return false;
        string? search = SearchText;
        // Null, empty or whitespace-only text shows every item. Otherwise "vod" matches "Vodka",
        // because the search is an ordinal, case-insensitive substring match.
        if (string.IsNullOrWhiteSpace(search)) return true;
        return vm.Name.IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0;
    }

    /// <summary>
    /// Background sync finished - reload the list (dispatched to the UI thread).
    /// </summary>
    private void OnAutoSyncCompleted(object? sender, EventArgs e)
    {
        // When the event is raised on the UI thread, the list is reloaded synchronously. From any
        // other thread, BeginInvoke queues the reload without waiting for it.
        if (uiDispatcher.CheckAccess())
        {
            Reload();
            return;
        }

        uiDispatcher.BeginInvoke(new Action(Reload));
    }

    public void Dispose()
    {
        // Only the scheduler subscription is released.
        syncScheduler.Synchronized -= OnAutoSyncCompleted;
    }
}
