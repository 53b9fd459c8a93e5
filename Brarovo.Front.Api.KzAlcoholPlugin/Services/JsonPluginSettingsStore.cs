/*
 * Persists plugin settings as indented JSON in the station's data storage directory. Load creates
 * the file with default settings when it is absent and falls back to defaults on a read or parse
 * error. Save writes through a temporary file that is then swapped into place. Update chains Load,
 * the caller's mutation and Save.
 */
namespace Brarovo.Front.Api.KzAlcoholPlugin.Services
{
    using System;
    using System.IO;
    using System.Text.Json;
    using Brarovo.Front.Api.KzAlcoholPlugin.Models;

    /// <summary>
    /// Хранит настройки плагина в JSON-файле в каталоге данных станции Front.
    /// </summary>
    internal sealed class JsonPluginSettingsStore : IPluginSettingsStore
    {
        private const string FileName = "PluginSettings.json";

        private readonly IPluginContextAdapter pluginContext;
        private readonly ILog logger;

        public JsonPluginSettingsStore(IPluginContextAdapter pluginContext, ILog logger)
        {
            this.pluginContext = pluginContext;
            this.logger = logger;
        }

        private string FilePath => Path.Combine(this.pluginContext.GetDataStorageDirectoryPath(), FileName);

        public PluginSettings Load()
        {
            if (!File.Exists(this.FilePath))
            {
                var defaults = new PluginSettings();
                this.Save(defaults);
                return defaults;
            }

            try
            {
                var json = File.ReadAllText(this.FilePath);
                // The JSON text null deserializes to null, which is replaced with defaults here.
                return JsonSerializer.Deserialize<PluginSettings>(json) ?? new PluginSettings();
            }
            catch (Exception exception)
            {
                this.logger.Error("Failed to read plugin settings file.", exception);
                // Defaults returned here are not written back, so the unreadable file stays on
                // disk until the next Save.
                return new PluginSettings();
            }
        }

        public void Save(PluginSettings settings)
        {
            var json = JsonSerializer.Serialize(settings, new JsonSerializerOptions { WriteIndented = true });
            // The temporary file sits beside the target, which keeps the swap within one
            // directory.
            var tempFilePath = this.FilePath + ".tmp";
            File.WriteAllText(tempFilePath, json);

            // File.Replace выполняет атомарную подмену в пределах одного каталога,
            // а на.NET Framework File.Move поверх существующего файла не работает.
            if (File.Exists(this.FilePath))
            {
                File.Replace(tempFilePath, this.FilePath, destinationBackupFileName: null);
            }
            else
            {
                // On the first save there is no target yet, so a plain move is enough.
                File.Move(tempFilePath, this.FilePath);
            }
        }

        public PluginSettings Update(Action<PluginSettings> mutate)
        {
            var settings = this.Load();
            // No lock spans these three steps. If Load fell back to defaults, this Save overwrites
            // the file with those defaults plus the mutation.
            mutate(settings);
            this.Save(settings);
            return settings;
        }
    }
}
