/*
 * Declares loading PluginSettings and updating them through a mutating callback that returns
 * settings.
 */
using System;
using Brarovo.Front.Api.KzAlcoholPlugin.Models;

namespace Brarovo.Front.Api.KzAlcoholPlugin.Services;

internal interface IPluginSettingsStore
{
    PluginSettings Load();
    PluginSettings Update(Action<PluginSettings> mutate);
}
