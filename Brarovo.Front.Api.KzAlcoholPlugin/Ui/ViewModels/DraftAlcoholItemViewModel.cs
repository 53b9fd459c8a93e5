/*
 * Wraps one opened container with its resolved product name and turns its status, first receipt
 * number and first fiscalization time into display strings.
 */
using Brarovo.Front.Api.KzAlcoholPlugin.Extensions;
using Brarovo.Front.Api.KzAlcoholPlugin.Models;

namespace Brarovo.Front.Api.KzAlcoholPlugin.Ui.ViewModels
{
    internal sealed class DraftAlcoholItemViewModel
    {
        public DraftAlcoholItemViewModel(OpenedContainerModel container, string productName)
        {
            Container = container;
            ProductName = productName;
        }

        public OpenedContainerModel Container { get; }

        public string ProductName { get; }

        public string StatusText => Container.MarkingCodeStatus.ToDisplayText();

        /// <summary>
        /// A null or empty receipt number shows as a dash.
        /// </summary>
        public string FirstReceiptNumberText => string.IsNullOrEmpty(Container.FirstFiscalReceiptNumber) ? "–" : Container.FirstFiscalReceiptNumber;

        /// <summary>
        /// Formats as two-digit day and month, four-digit year and 24-hour time; a missing
        /// timestamp yields a dash.
        /// </summary>
        public string FirstFiscalizedAtText => Container.FirstFiscalizedAt?.ToString("dd.MM.yyyy HH:mm") ?? "–";
    }
}
