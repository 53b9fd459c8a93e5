/*
 * Registers the plugin's services with the dependency injection container in groups: shared plugin
 * services, UI windows and view models, controllers, data and business services, migrations, and
 * telemetry. Each method returns the same collection, so the calls can be chained. UseDataServices
 * ends by calling UseMigrations, so the migrations come with it. Singletons hold shared objects
 * such as the data context factory and the window manager. Windows and view models are transient,
 * so each resolution builds a fresh instance.
 */
using System;
using System.Net.Http;
using Microsoft.Extensions.DependencyInjection;
using Brarovo.Front.Api.KzAlcoholPlugin.Controllers;
using Brarovo.Front.Api.KzAlcoholPlugin.Data;
using Brarovo.Front.Api.KzAlcoholPlugin.Data.Migrations;
using Brarovo.Front.Api.KzAlcoholPlugin.Data.Migrations.Migrations;
using Brarovo.Front.Api.KzAlcoholPlugin.Services;
using Brarovo.Front.Api.KzAlcoholPlugin.Services.Telemetry;
using Brarovo.Front.Api.KzAlcoholPlugin.Ui.ViewModels;
using Brarovo.Front.Api.KzAlcoholPlugin.Ui.Views;

namespace Brarovo.Front.Api.KzAlcoholPlugin.DependencyInjection
{
	/// <summary>
	/// Доступные расширения для <see cref="IServiceCollection"/>
	/// </summary>
	internal static class ServiceCollectionExtensions
	{
		// Delay after the last input before an entered marking code is checked.
		private const int MarkingCodeCheckDelayMilliseconds = 400;

		/// <summary>
		/// Совместные для всех приложений (POS, BackOffice) сервисы
		/// </summary>
		public static IServiceCollection UsePluginServices(this IServiceCollection services)
		{
			// PluginContext.Log is read when this method runs, so it must already be set. Every
			// consumer of it then gets that same instance.
			services.AddSingleton(PluginContext.Log);

			services.AddSingleton<IPluginContextAdapter, PluginContextAdapter>();
			return services;
		}

		/// <summary>
		/// Сервисы для пользовательского интерфейса
		/// </summary>
		public static IServiceCollection UseUiServices(this IServiceCollection services)
		{
			services.AddSingleton<IWindowFactory, WindowFactory>();
			services.AddSingleton<WindowManager>();

			services.AddTransient<PluginWindow>();
			services.AddTransient<PluginWindowViewModel>();
			// Each resolution creates a new debouncer with a 400 ms delay, so view models never
			// share a pending timer.
			services.AddTransient<IDebouncer>(_ => new DispatcherTimerDebouncer(TimeSpan.FromMilliseconds(MarkingCodeCheckDelayMilliseconds)));
			services.AddTransient<OpenContainerViewModel>();
			services.AddTransient<DraftAlcoholViewModel>();

			// Регистрируем PluginSettingsViewModel как конкретный тип и через
			// интерфейс IPluginSettingsViewModel.
			services.AddTransient<PluginSettingsViewModel>();
			// These are two separate transient registrations, so resolving the concrete type and
			// resolving the interface give two different instances.
			services.AddTransient<IPluginSettingsViewModel, PluginSettingsViewModel>();
			services.AddTransient<NomenclatureSettingsViewModel>();
			services.AddTransient<TelemetrySettingsViewModel>();
			services.AddTransient<TnVedCodesEditorViewModel>();
			// Registers a factory delegate that lets a consumer create editor view models on
			// demand. Each call resolves a new transient instance from the provider that resolved
			// the delegate.
			services.AddTransient(sp => (Func<TnVedCodesEditorViewModel>)(() => sp.GetRequiredService<TnVedCodesEditorViewModel>()));
			return services;
		}

		/// <summary>
		/// Сервисы, которые содержат методы-обработчики
		/// </summary>
		public static IServiceCollection UseControllers(this IServiceCollection services)
		{
			services.AddTransient<ButtonsController>();
			return services;
		}

		/// <summary>
		/// Сервисы с реализацией бизнес-логики
		/// </summary>
		public static IServiceCollection UseDataServices(this IServiceCollection services)
		{
			// A single data context factory, and with it a single connection-string cache and
			// mapping schema, is shared by the whole plugin.
			services.AddSingleton<IDataContextFactory, DataContextFactory>();
			services.AddSingleton<IKzAlcoholPluginStorage, KzAlcoholPluginStorage>();
			services.AddSingleton<IKzAlcoholService, KzAlcoholService>();
			services.AddSingleton<IKzFiscalizationService, KzFiscalizationService>();
			services.AddSingleton<KzChequeTaskProcessor>();
			services.AddSingleton<StaleReservationCleaner>();
			services.AddSingleton<MigrationsRunner>();
			// The nomenclature provider and service are transient, unlike the coordinator and
			// scheduler below, so each consumer gets its own instance.
			services.AddTransient<IAlcoholMarkingPluginNomenclatureProvider, AssortmentNomenclatureProvider>();
			services.AddTransient<INomenclatureService, NomenclatureService>();
			services.AddSingleton<IPluginSettingsStore, JsonPluginSettingsStore>();
			services.AddSingleton<INomenclatureSyncCoordinator, NomenclatureSyncCoordinator>();
			services.AddSingleton<ISyncSchedulerTimer, SyncSchedulerTimer>();
			services.AddSingleton<INomenclatureAutoSyncScheduler, NomenclatureAutoSyncScheduler>();

			services.UseMigrations();
			return services;
		}

		/// <summary>
		/// Сервисы с реализацией миграций
		/// </summary>
		public static IServiceCollection UseMigrations(this IServiceCollection services)
		{
			// Each migration is registered under BaseMigration. Resolving
			// IEnumerable<BaseMigration> yields them in the order they are added here.
			services.AddTransient<BaseMigration, CreateMenuItemProductInfoTableMigration>();
			services.AddTransient<BaseMigration, CreateOpenedContainersMigration>();
			services.AddTransient<BaseMigration, AddFiscalizationFieldsToOpenedContainersMigration>();
			services.AddTransient<BaseMigration, CreateNomenclatureSyncStateMigration>();
			return services;
		}

		/// <summary>
		/// Сервисы для телеметрии OpenTelemetry
		/// </summary>
		public static IServiceCollection UseTelemetryServices(this IServiceCollection services)
		{
			// One shared HttpClient is registered. Its requests pass through
			// GzipCompressingHandler before reaching the HttpClientHandler that sends them.
			services.AddSingleton(_ => new HttpClient(new GzipCompressingHandler(new HttpClientHandler())));
			services.AddSingleton<ITelemetryInfrastructureFactory, OtlpTelemetryInfrastructureFactory>();
			services.AddSingleton<TelemetryCollectorFactory>();
			// Collectors are transient, so each resolution yields a new collector. The collector
			// factory and TelemetryService stay single instances.
			services.AddTransient<ITelemetryCollector, TelemetryCollector>();
			services.AddSingleton<ITelemetryService, TelemetryService>();
			return services;
		}
	}
}
