using System;

namespace Brarovo.Front.Api.KzAlcoholPlugin.Services;

/// <summary>
/// Резервирование кодов маркировки под позиции чека и их финализация после печати.
/// </summary>
internal interface IKzFiscalizationService
{
    string SelectMarkingCodeForSale(Guid productId, string existingCommodityMark);
    void FinalizeSale(string markingCode, bool fiscalizationSucceeded, int orderNumber, string firstFiscalReceiptNumber);
}
