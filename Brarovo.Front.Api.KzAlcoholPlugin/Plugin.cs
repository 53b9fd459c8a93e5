/*
 * Registers the plugin with the host and manages its lifetime. A static constructor hooks assembly
 * resolution so that requests for a fixed set of dependency-injection, logging and diagnostics
 * assemblies resolve to a copy already loaded in the app domain, or failing that to a DLL beside
 * the plugin assembly. The instance constructor builds a service provider, then initializes
 * storage, attaches buttons and starts background workers in a fixed order. Telemetry starts with
 * the loaded settings only if none of those steps raised a license restriction. Disposing the
 * plugin disposes the provider and the disposable services it created.
 */
using System;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using Brarovo.Front.Api.Attributes;
using Brarovo.Front.Api.Exceptions;
using Brarovo.Front.Api.KzAlcoholPlugin.Controllers;
using Brarovo.Front.Api.KzAlcoholPlugin.Data;
using Brarovo.Front.Api.KzAlcoholPlugin.DependencyInjection;
using Brarovo.Front.Api.KzAlcoholPlugin.Resources;
using Brarovo.Front.Api.KzAlcoholPlugin.Services;
using Brarovo.Front.Api.KzAlcoholPlugin.Services.Telemetry;

namespace Brarovo.Front.Api.KzAlcoholPlugin
{
  #pragma warning disable Api003
  [PluginLicenseModuleId(ModuleId)]
  #pragma warning restore Api003
  sealed class Plugin : IFrontPlugin
  {
    private const int ModuleId = 21128501;

    // Сборки Microsoft.Extensions и DiagnosticSource подтягиваются транзитивно и могут конфликтовать
    // с уже загруженными копиями — такие запросы разрешаются в уже загруженную сборку.
    private static readonly string[] AssemblyRedirectNames =
    {
      "Microsoft.Extensions.DependencyInjection",
      "Microsoft.Extensions.DependencyInjection.Abstractions",
      "Microsoft.Extensions.Logging.Abstractions",
      "System.Diagnostics.DiagnosticSource"
    };

    private readonly ServiceProvider serviceProvider;

    /// <summary>
    /// Runs once per app domain, before the first Plugin instance is constructed.
    /// </summary>
    static Plugin()
    {
      AppDomain.CurrentDomain.AssemblyResolve += OnAssemblyResolve;
    }

#pragma warning disable Api006
    public Plugin()
    {
      PluginContext.Log.Info(string.Format("Registering {0} plugin...", PluginResources.PluginName));

      // Every service below is resolved from this provider, which is built with scope validation
      // turned off by the false argument.
      serviceProvider = RegisterServices();

      // A LicenseRestrictionException from any step logs a warning and ends registration: later
      // steps are skipped, telemetry never starts and no success message is logged, but the
      // provider is kept for Dispose.
      try
      {
        serviceProvider.GetRequiredService<IKzAlcoholPluginStorage>().Initialize();
        serviceProvider.GetRequiredService<ButtonsController>().Attach();
        serviceProvider.GetRequiredService<INomenclatureAutoSyncScheduler>().Start();
        serviceProvider.GetRequiredService<KzChequeTaskProcessor>().Register();
        serviceProvider.GetRequiredService<StaleReservationCleaner>().Start();
      }
      catch(LicenseRestrictionException exception)
      {
        PluginContext.Log.Warn(exception.Message);

        return;
      }

      // Settings are loaded once here, and telemetry must be initialized with them before
      // TrackPluginStarted is called.
      var settings = serviceProvider.GetRequiredService<IPluginSettingsStore>().Load();

      var telemetryService = serviceProvider.GetRequiredService<ITelemetryService>();

      telemetryService.Initialize(settings);
      telemetryService.TrackPluginStarted();

      PluginContext.Log.Info(string.Format("{0} plugin was successfully registered on server.", PluginResources.PluginName));
    }
#pragma warning restore Api006

    public void Dispose()
    {
      serviceProvider.Dispose();
    }

    private ServiceProvider RegisterServices()
    {
      return new ServiceCollection()
        .UsePluginServices()
        .UseDataServices()
        .UseControllers()
        .UseUiServices()
        .UseTelemetryServices()
        .BuildServiceProvider(false);
    }

    private static System.Reflection.Assembly OnAssemblyResolve(object sender, ResolveEventArgs args)
    {
      // args.Name is a full display name such as "System.Diagnostics.DiagnosticSource,
      // Version=..., Culture=neutral, PublicKeyToken=..."; parsing it keeps only the simple name,
      // so the version in the request is ignored.
      var requested = new System.Reflection.AssemblyName(args.Name);

      // Returning null leaves names outside the list to other handlers or to the normal load
      // failure.
      if(requested.Name == null || Array.IndexOf(AssemblyRedirectNames, requested.Name) < 0)
      {
        return null;
      }

      // The first loaded assembly with the same simple name is returned whatever its version, so a
      // request for a newer version receives the older loaded copy.
      var loaded = AppDomain.CurrentDomain.GetAssemblies()
        .FirstOrDefault(assembly => assembly.GetName().Name == requested.Name);

      if(loaded != null)
      {
        return loaded;
      }

      // Если сборка ещё не загружена — загружаем её из каталога плагина.
      var redirected = System.IO.Path.Combine(
        System.IO.Path.GetDirectoryName(typeof(Plugin).Assembly.Location),
        requested.Name + ".dll");

      // With no such file, null is returned and the load fails as it would without this handler.
      return System.IO.File.Exists(redirected) ? System.Reflection.Assembly.LoadFrom(redirected) : null;
    }
  }
}
