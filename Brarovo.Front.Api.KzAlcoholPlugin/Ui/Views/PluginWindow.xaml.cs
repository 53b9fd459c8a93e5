/*
 * Hosts the plugin's window. The view model is bound as data context, the dark theme is applied, a
 * startup parameter picks the first screen, and closing disposes the view model and clears cached
 * theme resources.
 */
using System;
using System.Windows;
using Brarovo.Front.Api.KzAlcoholPlugin.Services;
using Brarovo.Front.Api.KzAlcoholPlugin.Ui.Resources;
using Brarovo.Front.Api.KzAlcoholPlugin.Ui.Resources.Theme;
using Brarovo.Front.Api.KzAlcoholPlugin.Ui.ViewModels;

namespace Brarovo.Front.Api.KzAlcoholPlugin.Ui.Views
{
  internal partial class PluginWindow : Window, IStartupParameterReceiver
  {
    private readonly PluginWindowViewModel viewModel;

    public PluginWindow(PluginWindowViewModel viewModel, ILog logger)
    {
      DataContext = this.viewModel = viewModel;
      
      // Applied before InitializeComponent, so the theme is in place when the window's XAML loads.
      ThemeManager.ApplyTheme("DefaultTheme.Dark", logger);
      
      InitializeComponent();
    }

    public void ApplyStartupParameter(object parameter)
    {
      // Any other parameter, null included, falls back to default(PluginScreen).
      viewModel.Start(parameter is PluginScreen target ? target : default(PluginScreen));
    }

    protected override void OnClosed(EventArgs e)
    {
      viewModel.Dispose();

      base.OnClosed(e);
      
      CachedResourceDictionary.ResetCache();
      ThemeManager.Clear();
    }
  }
}
