/*
 * Registers the plugin's two buttons with the host and opens the plugin window when either is
 * pressed. Attach asks the plugin context adapter for a plugins-menu button and an
 * order-edit-screen button, and keeps each returned IDisposable handle so Dispose can remove them
 * later. The menu button opens the window on the settings screen. The order-edit button logs the
 * press and opens the window on the open-container screen. Both handlers ignore the tuple of host
 * services they receive and hand control to the shared WindowManager, and Attach may be called
 * again because it disposes earlier buttons first.
 */
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.KzAlcoholPlugin.Resources;
using Brarovo.Front.Api.KzAlcoholPlugin.Services;
using Brarovo.Front.Api.KzAlcoholPlugin.Ui.ViewModels;
using Brarovo.Front.Api.KzAlcoholPlugin.Ui.Views;
using Brarovo.Front.Api.UI;

namespace Brarovo.Front.Api.KzAlcoholPlugin.Controllers;

/// <summary>
/// Owns the button handles for its lifetime; each handle is released at most once, because Dispose
/// nulls the field right after disposing it.
/// </summary>
internal sealed class ButtonsController : IDisposable
{
    #region Internals

    /// <summary>
    /// Vector path data passed as the icon argument when the order-edit button is added; changing
    /// it changes only the drawn shape, not what the button does.
    /// </summary>
    internal const string DraftAlcoholButtonIconGeometry =
        "M 440.1 80.5 c -22.4 6.3 -37.6 28.6 -45.3 66.7 -2.1 10.1 -2.3 14.1 -2.3 37.3 0 20.9 0.4 28 1.9 36 6.4 35 21.3 58.6 41.9 66.4 l 2.7 1.1 0 18 0 18 -11.1 0 c -9.6 0 -11.7 0.3 -15 2.2 -5.2 2.9 -7.9 8.5 -7.9 16.6 l 0 6.2 -43.9 0 c -48 0 -59.4 0.8 -75.7 5.6 -20.4 5.8 -36.2 14.6 -50.4 28.1 -10.6 10 -17.8 19.7 -23.8 31.9 -12.9 25.8 -15.7 46.4 -13.3 95.1 1.5 30.3 5.8 107.9 7.1 128.8 0.6 8.8 3 50.6 5.5 93 4.3 73.5 11.8 193.4 15.1 243.5 2.6 38.5 1.2 54.9 -6.5 73 -5.8 14 -11.5 21.5 -32.1 42.5 -21.6 22 -22.5 23.3 -22.4 34.5 0.1 8.2 2.8 13.9 8.6 17.7 l 4.2 2.8 122.5 0.3 c 85.1 0.2 123.7 0 126.3 -0.8 8.4 -2.4 13.7 -10.2 13.8 -20.1 0 -10.3 -1.4 -12.5 -20.8 -32.3 -9.7 -10 -20.2 -21 -23.1 -24.6 -10.9 -13 -21.8 -32.1 -27.5 -48 -7.3 -20.1 -8.2 -26.5 -17.1 -122.7 -1.9 -20.8 -4.8 -52.2 -6.4 -69.8 -12.3 -131.9 -16.4 -226.7 -11.8 -266 4.5 -38.2 13 -64.5 26.7 -82.7 10.3 -13.6 25.2 -23 41.8 -26.3 3 -0.6 3.2 -0.5 3.2 2 0 4.3 2.6 9.1 6.6 12.1 l 3.7 2.9 33.6 0.3 c 31.3 0.2 33.8 0.1 37.1 -1.6 5.3 -2.9 8 -7.5 8 -13.8 0 -5.2 0.1 -5.3 3.3 -5.8 1.7 -0.3 18.7 -1.4 37.7 -2.6 19 -1.1 37.2 -2.3 40.5 -2.6 l 6 -0.6 4 7.9 c 2.2 4.3 17.2 33.7 33.4 65.3 20.3 39.9 30.3 58.5 32.6 60.7 4.8 4.6 10.4 5.9 16.7 3.8 8.3 -2.7 35.1 -14.7 38.7 -17.3 3.5 -2.6 7 -9.1 7.1 -13.1 0 -2.7 -9.4 -31.6 -25.6 -78.5 -6.3 -18 -11.4 -33.2 -11.4 -33.6 0 -0.4 3.5 -1.1 7.8 -1.5 4.2 -0.4 10.1 -1.6 13 -2.7 7.5 -2.8 16.3 -11.3 20.4 -19.6 3.1 -6.3 3.3 -7.3 3.3 -17.2 0 -9.9 -0.2 -11 -3.3 -17.2 -4.2 -8.5 -10.3 -14.8 -18.3 -18.9 -6 -3 -7.3 -3.3 -20.9 -4 -8 -0.4 -20.9 -0.8 -28.7 -0.8 -7.8 -0.1 -14.4 -0.4 -14.7 -0.9 -0.5 -0.8 14 -38.1 15.3 -39.5 0.4 -0.4 3.2 0.2 6.2 1.4 10.3 4.1 21.7 2.2 28.2 -4.9 2.7 -2.9 13.1 -25.7 43 -94.7 11.7 -27.1 12.1 -28.2 12.1 -35 -0.1 -5 -0.7 -8.4 -2.3 -11.9 -4.9 -11.1 -9.8 -14.8 -31.8 -23.8 -18 -7.4 -25.1 -8.4 -34.8 -4.8 -7 2.6 -15.3 10.4 -17.2 16 -0.6 1.9 -7.5 20.1 -15.3 40.5 -28.4 74.1 -29.2 76.5 -29.3 83 0 4.6 0.6 7.2 2.6 11.2 3.1 6 5.6 8.1 13.1 11.4 3.1 1.3 5.6 3 5.6 3.7 0 0.7 -4.1 11.4 -9.2 23.7 l -9.1 22.5 -11.1 0 c -14.6 0 -104.7 -3 -106.3 -3.5 -0.9 -0.3 -1.3 -2.9 -1.3 -8.3 0 -6.6 -0.4 -8.5 -2.3 -11.3 -3.7 -5.6 -7.6 -6.9 -20.4 -6.9 l -11.3 0 0 -17.8 0 -17.7 7.1 -3.3 c 13 -6.1 23.6 -19.6 30.5 -38.8 8.3 -23.3 11.6 -50 9.5 -76.9 -3.8 -47 -20.6 -80.2 -44.6 -88 -7.3 -2.4 -16.1 -2.8 -22.4 -1 z m 19.5 23 c 11.2 6.6 20.6 26.2 25.1 52.5 2 11.9 2.3 44 0.5 55.5 -4.4 27.3 -13.7 46.7 -25.5 53.5 -18.8 10.8 -36.7 -8.2 -44.3 -47 -2.2 -11.3 -3 -42.9 -1.5 -55.7 3.6 -30.1 14.1 -53.1 27.4 -59.8 6.3 -3.2 11.7 -2.9 18.3 1 z m 239.1 63.1 c 15.9 6.5 16.6 6.9 18.7 10.5 2.6 4.4 1.9 8.1 -3.8 21.1 -2.9 6.8 -9 20.6 -13.4 30.8 -4.4 10.2 -12.8 29.5 -18.6 43 -5.9 13.4 -11.2 24.8 -11.9 25.2 -0.7 0.4 -2 0.8 -3 0.8 -2.8 0 -33.1 -13 -34.5 -14.8 -0.7 -0.9 -1.1 -2.8 -0.9 -4.2 0.2 -1.4 4.8 -14 10.1 -28 5.4 -14 13.6 -35.6 18.2 -48 15.7 -41.5 14.7 -39.4 20.1 -41 4.5 -1.3 4.6 -1.3 19 4.6 z m -225.7 230.4 l 0 51.5 -23.5 0.3 -23.5 0.2 0 -52 0 -52 23.5 0.2 23.5 0.3 0 51.5 z m -68 3.4 l 0 30.5 -4.7 0.7 c -7.1 1 -22 6.1 -28.3 9.6 -37.1 20.5 -55.9 63.1 -61.1 137.8 -1.8 25.6 -0.1 74.2 5.2 152.4 2.9 43.2 13 155.4 21.4 237.6 3 29.1 2.9 28.5 6.6 42.8 3.4 13.1 7.2 22.9 13.9 36.3 10.2 20.3 18.5 31.1 43.4 56.6 9.7 9.9 17.6 18.6 17.6 19.2 0 0.8 -31.2 1.1 -117 1.1 -87.9 0 -117 -0.3 -117 -1.2 0 -0.6 8.2 -9.5 18.3 -19.7 23.5 -24 31.4 -35.6 38.1 -56.7 7.1 -22 7.6 -32.9 4.2 -86.4 -2.5 -39.5 -5.6 -89.3 -7.6 -123.5 -0.6 -9.4 -2.2 -35 -3.5 -57 -1.4 -22 -3.2 -51.5 -4 -65.5 -0.8 -14 -2.8 -48.2 -4.5 -76 -4.6 -77.6 -8 -146 -8 -160.6 0 -33.4 10.2 -59.9 30.6 -79.5 8.7 -8.3 14.2 -12 25.9 -17.5 10.8 -5.2 25.2 -9.1 37.5 -10.3 4.7 -0.5 27.5 -0.9 50.8 -1 l 42.2 -0.1 0 30.4 z m 155 -26.4 c 59.3 1.7 124.4 4.1 127.8 4.6 5.3 0.8 11.7 7.9 13.1 14.3 1.3 6.1 0.7 9.2 -2.7 14.4 -5 7.5 -5.2 7.6 -56.6 10.8 -25.4 1.6 -63.6 4 -85.1 5.3 -21.4 1.4 -44.3 2.8 -50.7 3.2 l -11.8 0.7 0 -27.8 0 -27.8 16.3 0.7 c 8.9 0.4 31.3 1.1 49.7 1.6 z m 95 64.3 c 0 0.2 4.1 12.2 9 26.6 5 14.4 9 26.6 9 27 0 1.1 -32.9 15.3 -34.3 14.8 -1.7 -0.7 -34.1 -63.6 -33.2 -64.5 0.3 -0.4 11.3 -1.4 24.3 -2.3 13 -0.9 24 -1.7 24.5 -1.8 0.4 0 0.7 0 0.7 0.2 z m 31.4 91.5 c 3.1 9.2 5.6 17 5.6 17.3 0 1.3 -27.1 12.2 -28 11.3 -1.8 -1.9 -16.1 -31.9 -15.3 -32.2 0.4 -0.2 7.1 -3.2 14.8 -6.6 7.7 -3.5 14.8 -6.4 15.7 -6.5 1.3 -0.1 2.9 3.7 7.2 16.7 z M 866.5 548.6 c -1.1 0.3 -3.6 1.1 -5.5 1.9 -4.8 1.8 -181.7 83.5 -202.7 93.6 -12 5.7 -17.9 13.4 -20.3 26.7 -1.5 8.5 -0.5 13.3 7.5 34.6 13.9 37.3 27.5 65.1 48.6 99.1 24.3 39.3 40.7 60.3 79.1 101.1 35.6 37.9 52 60.6 70.8 98.4 16 31.9 25.2 61.4 32.4 103 1.9 10.9 4.2 21.3 5.1 23.1 2.9 5.5 9.8 11.5 15.9 13.8 6.6 2.5 16.4 2.8 22.2 0.7 3.7 -1.3 57.4 -26.2 119.9 -55.5 24.3 -11.4 28.6 -13.8 32.6 -17.9 5.9 -6.1 8.9 -13.8 8.9 -23.2 0 -10 -2.6 -15 -17 -32 -32.6 -38.5 -49.8 -65.5 -62.7 -98.5 -11.4 -28.9 -16.1 -54.5 -18.3 -99 -2.7 -55.8 -12.8 -102.1 -35.2 -160.5 -12 -31.3 -21.9 -52.6 -36.7 -78.9 -9.8 -17.6 -14.5 -23 -23.5 -27.2 -6.2 -2.9 -16.4 -4.5 -21.1 -3.3 z m 12.3 22.8 c 1.5 0.8 3.6 2.5 4.8 3.8 5.3 5.8 28.1 48.5 26.7 49.8 -0.4 0.4 -4.8 2.6 -9.8 4.8 -7.6 3.3 -108.5 50.3 -196.4 91.3 -12.9 6 -24 10.8 -24.5 10.6 -2 -0.8 -20.2 -46.4 -20.6 -51.7 -1 -12.1 0 -13 36 -29.6 16.2 -7.5 39.2 -18.1 51 -23.6 11.8 -5.5 26.7 -12.4 33 -15.3 6.3 -2.9 29.1 -13.4 50.5 -23.4 40.6 -18.8 43.4 -19.7 49.3 -16.7 z m 46.9 87.6 c 11.4 28.8 20.4 57.1 26.2 83 6.2 27.9 8.6 46.6 10.6 82.3 0.8 15 1.8 29.3 2.1 31.9 l 0.7 4.7 -7.9 5.1 c -19.4 12.4 -39 16.6 -59.6 12.6 -8.6 -1.7 -11.7 -2.8 -27.8 -9.6 -22 -9.3 -35.2 -12.3 -54 -12.3 -13.7 0 -25.2 2.1 -39.2 6.9 l -10.3 3.6 -3.3 -3.9 c -22.1 -25.6 -43.1 -55.3 -60.9 -86.3 -7.2 -12.4 -13.6 -25 -13 -25.6 0.2 -0.2 7.3 -3.6 15.8 -7.5 8.5 -3.9 40.8 -18.9 71.9 -33.4 120.9 -56.3 140.5 -65.4 141.9 -65.2 0.8 0.1 3.7 6 6.8 13.7 z m -92.6 220.5 c 9.7 1.7 18.1 4.4 33 10.9 26.6 11.4 47.3 13.8 70.1 8.1 3.5 -0.9 12.3 -4.5 19.7 -8.1 7.3 -3.6 13.4 -6.4 13.6 -6.2 0.1 0.2 1 3.9 2 8.3 0.9 4.4 3.6 13.8 6 21 12.7 38 32.7 71.7 67.2 113 15.6 18.8 15.3 18.3 15.3 22.6 0 5.5 -3.6 8.8 -15 14 -5.2 2.3 -36.7 17 -70 32.6 -33.3 15.7 -62 28.7 -63.7 29 -7.2 1.2 -11.5 -3.1 -12.7 -12.7 -1.4 -11.4 -8.8 -45.7 -13.1 -60.6 -15.8 -54.3 -46.4 -106.8 -88.9 -152.4 -7.4 -7.9 -13.3 -14.7 -13.1 -15.1 0.5 -0.8 11.6 -3.8 18 -4.8 8.1 -1.4 22.6 -1.2 31.6 0.4 z";

    #endregion

    #region Constructor

    /// <summary>
    /// Only stores its dependencies; no button exists until Attach is called.
    /// </summary>
    public ButtonsController(IPluginContextAdapter pluginContext, WindowManager windowManager, ILog log)
    {
        this.pluginContext = pluginContext;
        this.windowManager = windowManager;
        this.log = log;
    }

    #endregion

    #region Other methods

    /// <summary>
    /// Removes whichever buttons are registered and nulls their handles, so a second call, or a
    /// call before Attach, does nothing.
    /// </summary>
    public void Dispose()
    {
        pluginsMenuButton?.Dispose();
        pluginsMenuButton = null;

        orderEditButton?.Dispose();
        orderEditButton = null;
    }

    public void Attach()
    {
        // Releasing the earlier handles before new ones overwrite the fields keeps repeated Attach
        // calls from leaving duplicate buttons in the host.
        Dispose();

        // The host calls ShowPluginSettingsWindow when the menu entry labelled with the KegAlcohol
        // resource string is pressed.
        pluginsMenuButton = pluginContext.AddButtonToPluginsMenu(PluginResources.KegAlcohol, ShowPluginSettingsWindow);
        // Adds a button labelled with the DraftAlcohol resource string and drawn with the geometry
        // above; its handler receives the current order and host services.
        orderEditButton = pluginContext.AddButtonToOrderEditScreen(
            PluginResources.DraftAlcohol, ShowDraftAlcoholWindow, DraftAlcoholButtonIconGeometry);
    }

    #endregion

    #region Private

    #region Private fields

    private readonly IPluginContextAdapter pluginContext;
    private readonly WindowManager windowManager;
    private readonly ILog log;

    /// <summary>
    /// Handles returned by the host, where disposing one removes that button; both are null before
    /// Attach and after Dispose.
    /// </summary>
    private IDisposable? pluginsMenuButton;
    private IDisposable? orderEditButton;

    #endregion

    #region Private methods

    /// <summary>
    /// The host passes its view manager and receipt printer; both are discarded because the window
    /// is opened through WindowManager instead.
    /// </summary>
    private void ShowPluginSettingsWindow(
        (IViewManager viewManager, IReceiptPrinter receiptPrinter) _)
    {
        windowManager.Show<PluginWindow>(PluginScreen.Settings);
    }

    /// <summary>
    /// The order, operation service and view manager from the host are discarded, so the window
    /// opens on the same screen whichever order is being edited.
    /// </summary>
    private void ShowDraftAlcoholWindow(
        (IOrder order, IOperationService operationService, IViewManager viewManager) _)
    {
        // Writes the button caption from PluginResources to the log, leaving a trace of each
        // press.
        log.Info($"Pressed \"{PluginResources.DraftAlcohol}\".");
        windowManager.Show<PluginWindow>(PluginScreen.OpenContainer);
    }
    #endregion

    #endregion
}
