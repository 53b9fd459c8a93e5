/*
 * Tests the settings screen and its panels: the draft list of opened containers, the settings
 * file, the TN VED code editor, keyboard popups, failed settings writes and the plug-in window's
 * navigation. Each test builds the screens through Front, drives their commands as the UI would,
 * and checks the view models, the settings store or the host's messages. Popups such as the
 * keyboard appear in the PopupContent of the screen or editor that asked for them and are cleared
 * on save or close.
 */
using System.IO;
using System.Windows.Input;
using Brarovo.Front.Api.KzAlcoholPlugin.Data;
using Brarovo.Front.Api.KzAlcoholPlugin.Data.Entity;
using Brarovo.Front.Api.KzAlcoholPlugin.Models;
using Brarovo.Front.Api.KzAlcoholPlugin.Resources;
using Brarovo.Front.Api.KzAlcoholPlugin.Services;
using Brarovo.Front.Api.KzAlcoholPlugin.Ui.ViewModels;
using Xunit;

namespace Brarovo.Front.Api.KzAlcoholPlugin.Tests;

public class SettingsScreenTests
{
    [Fact]
    public void DraftListShowsNamesAndNarrowsByStatusAndSearch()
    {
        using var front = new Front();
        var porter = front.AddProduct("Porter");
        front.Get<INomenclatureSyncCoordinator>().TrySynchronize();
        var storage = front.Get<IKzAlcoholPluginStorage>();
        // Three containers: two for the porter, five minutes apart, and one for a product that is
        // not in the nomenclature.
        storage.TryAddOpenedContainer(new OpenedContainerEntityItem(porter.Id, "P-1", DateTime.Now.AddMinutes(-5), MarkingCodeStatus.NotWrittenOff));
        storage.TryAddOpenedContainer(new OpenedContainerEntityItem(porter.Id, "P-2", DateTime.Now, MarkingCodeStatus.NotWrittenOff));
        storage.TryAddOpenedContainer(new OpenedContainerEntityItem(Guid.NewGuid(), "GONE-1", DateTime.Now, MarkingCodeStatus.NotWrittenOff));
        // Only P-1 is then marked fiscalized, with receipt R-100; the NotWrittenOff filter below
        // expects P-2 and GONE-1.
        storage.TryReserveEarliestNotWrittenOff(porter.Id, DateTime.Now);
        storage.MarkFiscalized("P-1", 5, "R-100", DateTime.Now);
        var draft = front.Create<DraftAlcoholViewModel>();
        string[] Codes() => draft.Containers.Select(row => row.Container.MarkingCode).OrderBy(code => code).ToArray();

        draft.InitializeCommand.Execute(null);
        Assert.Equal(new[] { "GONE-1", "P-1", "P-2" }, Codes());
        // A container whose product is missing from the nomenclature shows the ProductRemoved text
        // as its name.
        Assert.Equal(PluginResources.ProductRemoved, draft.Containers.Single(row => row.Container.MarkingCode == "GONE-1").ProductName);
        Assert.Equal("R-100", draft.Containers.Single(row => row.Container.MarkingCode == "P-1").FirstReceiptNumberText);

        draft.SetFilterFiscalizedCommand.Execute(null);
        Assert.Equal(new[] { "P-1" }, Codes());
        draft.SetFilterNotWrittenOffCommand.Execute(null);
        Assert.Equal(new[] { "GONE-1", "P-2" }, Codes());

        draft.SetFilterAllCommand.Execute(null);
        // Search matches product names regardless of case, receipt numbers and marking codes, as
        // the next three checks show.
        draft.SearchText = "porter";
        Assert.Equal(new[] { "P-1", "P-2" }, Codes());
        draft.SearchText = "r-100";
        Assert.Equal(new[] { "P-1" }, Codes());
        draft.SearchText = "gone";
        Assert.Equal(new[] { "GONE-1" }, Codes());
        draft.SearchText = "nothing like it";
        Assert.True(draft.NothingFound);
    }

    [Fact]
    public void SettingsFileIsWrittenKeptAndReadBackToDefaultsWhenBroken()
    {
        using var front = new Front();
        var store = front.Get<IPluginSettingsStore>();
        var path = Path.Combine(front.DataDirectory, "PluginSettings.json");

        // Loading with no file gives the default code list and writes the file.
        Assert.Equal(new[] { "2203 00 090 0" }, store.Load().TnVedCodes);
        Assert.Contains("2203 00 090 0", File.ReadAllText(path));

        // Two separate updates both survive, so a later update keeps the earlier change.
        store.Update(settings => settings.AutoSyncEnabled = true);
        store.Update(settings => settings.TelemetryCollectMetrics = false);
        var loaded = store.Load();
        Assert.True(loaded.AutoSyncEnabled);
        Assert.False(loaded.TelemetryCollectMetrics);

        // A file that is not valid JSON loads as defaults (auto-sync off, 60 minutes) and is left
        // on disk unchanged.
        File.WriteAllText(path, "{ broken");
        loaded = store.Load();
        Assert.False(loaded.AutoSyncEnabled);
        Assert.Equal(60, loaded.AutoSyncIntervalMinutes);
        Assert.Equal("{ broken", File.ReadAllText(path));
    }

    [Fact]
    public void TnVedEditorAddsValidCodesOnlyAndTheNextSyncUsesThem()
    {
        using var front = new Front();
        front.AddProduct("Cider", "2206 00 310 0");
        var settingsScreen = front.CreateSettingsScreen();
        var nomenclature = (NomenclatureSettingsViewModel)settingsScreen.CommonSettingsViewModel;
        nomenclature.OpenTnVedCodesEditorCommand.Execute(null);
        var editor = Assert.IsType<TnVedCodesEditorViewModel>(settingsScreen.PopupContent);

        // Opens the keyboard from the editor, types and saves; the keyboard closes either way,
        // valid code or not.
        void Type(string code)
        {
            editor.AddCodeCommand.Execute(null);
            var keyboard = Assert.IsType<KeyboardViewModel>(editor.PopupContent);
            keyboard.Input = code;
            keyboard.SaveChangesCommand.Execute(null);
            Assert.Null(editor.PopupContent);
        }

        // Removing the only code is expected to leave it in place, so the list never goes empty.
        editor.RemoveCodeCommand.Execute("2203 00 090 0");
        Assert.Single(editor.TnVedCodes);
        Type("2206 00 310 0");
        Type("hello");
        // Both bad entries, a word and wrongly grouped digits, are refused with a warning each in
        // the host's messages, and the list keeps just the two valid codes.
        Type("220600 3100");
        Assert.Equal(new[] { "2203 00 090 0", "2206 00 310 0" }, editor.TnVedCodes);
        Assert.Equal(
            new[] { "hello", "220600 3100" }.Select(code => "Warning: " + string.Format(PluginResources.TnVedCodeInvalidFormat, code)),
            front.Host.Messages.Where(message => message.StartsWith("Warning: ")));

        // Saving closes the editor and writes the list to the settings store, and the next sync
        // picks up the cider through its new code.
        editor.SaveCommand.Execute(null);
        Assert.Null(settingsScreen.PopupContent);
        Assert.Equal(new[] { "2203 00 090 0", "2206 00 310 0" }, front.Get<IPluginSettingsStore>().Load().TnVedCodes);
        Assert.Equal(1, front.Get<INomenclatureSyncCoordinator>().TrySynchronize());
    }

    [Fact]
    public void KeyboardResultReachesTheCallerAndACancelDoesNot()
    {
        using var front = new Front();
        var settingsScreen = front.CreateSettingsScreen();
        var draft = settingsScreen.DraftAlcoholViewModel;

        // The search panel's keyboard shows in the settings screen's popup, not the panel's own.
        draft.SearchCommand.Execute(null);
        var keyboard = Assert.IsType<KeyboardViewModel>(settingsScreen.PopupContent);
        keyboard.Input = "porter";
        keyboard.SaveChangesCommand.Execute(null);
        Assert.Equal("porter", draft.SearchText);
        Assert.Null(settingsScreen.PopupContent);

        draft.SearchCommand.Execute(null);
        keyboard = Assert.IsType<KeyboardViewModel>(settingsScreen.PopupContent);
        keyboard.Input = "stout";
        // Closing without saving leaves the earlier search text.
        keyboard.CloseCommand.Execute(null);
        Assert.Equal("porter", draft.SearchText);
        Assert.Null(settingsScreen.PopupContent);
    }

    [Fact]
    public void SettingsThatCannotBeWrittenLeaveTheScreenUpAndTheNextTrySaves()
    {
        using var front = new Front();
        var settingsScreen = front.CreateSettingsScreen();
        var nomenclature = (NomenclatureSettingsViewModel)settingsScreen.CommonSettingsViewModel;
        var telemetry = settingsScreen.TelemetrySettingsViewModel;

        // Opens a setting's keyboard, types a value and confirms; the popup closes even when the
        // write fails.
        void Confirm(ICommand edit, string typed)
        {
            edit.Execute(null);
            var keyboard = Assert.IsType<KeyboardViewModel>(settingsScreen.PopupContent);
            keyboard.Input = typed;
            keyboard.SaveChangesCommand.Execute(null);
            Assert.Null(settingsScreen.PopupContent);
        }

        // Another program holds the file that the settings are first written to.
        using (File.Open(Path.Combine(front.DataDirectory, "PluginSettings.json.tmp"), FileMode.Create, FileAccess.ReadWrite, FileShare.None))
        {
            // While the temporary file is held with FileShare.None, the interval entered here is
            // not stored, as the check after the block shows.
            Confirm(telemetry.EditCollectorUrlCommand, "http://localhost:4318");
            Confirm(telemetry.EditExportIntervalCommand, "5");
            Confirm(nomenclature.EditIntervalCommand, "30");
        }

        Assert.Equal(60, front.Get<IPluginSettingsStore>().Load().AutoSyncIntervalMinutes);
        // Once the file is released, the same entry is stored.
        Confirm(nomenclature.EditIntervalCommand, "30");
        Assert.Equal(30, front.Get<IPluginSettingsStore>().Load().AutoSyncIntervalMinutes);
    }

    [Fact]
    public void WindowStartsOnTheAskedScreenAndBackReturnsThenCloses()
    {
        using var front = new Front();
        var openContainer = front.CreateOpenContainerScreen();
        var settingsScreen = front.CreateSettingsScreen();
        using var window = new PluginWindowViewModel(settingsScreen, openContainer);
        var closed = false;
        window.SetCloseBaseWindowAction(() => closed = true);

        // Start picks the first screen; the default PluginScreen value opens settings.
        window.Start(PluginScreen.OpenContainer);
        Assert.Same(openContainer, window.CurrentViewModel);
        window.Start(default);
        Assert.Same(settingsScreen, window.CurrentViewModel);

        window.NavigateToOpenContainerCommand.Execute(null);
        openContainer.InitializeCommand.Execute(null);
        Assert.Same(openContainer, window.CurrentViewModel);
        window.GoBackCommand.Execute(null);
        Assert.Same(settingsScreen, window.CurrentViewModel);
        Assert.False(closed);

        // After going back, the open-container screen no longer takes scans.
        front.Host.Scan("AFTER-BACK");
        Assert.Equal(string.Empty, openContainer.MarkingCode);

        // Back from the settings screen closes the host window, and so does the settings screen's
        // own CloseCommand.
        window.GoBackCommand.Execute(null);
        Assert.True(closed);
        closed = false;
        ((IPluginSettingsViewModel)settingsScreen).CloseCommand.Execute(null);
        Assert.True(closed);
    }
}
