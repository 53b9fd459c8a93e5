/*
 * Declares reading the nomenclature items and a synchronization call that returns an int.
 */
using System.Collections.Generic;
using Brarovo.Front.Api.KzAlcoholPlugin.Models;

namespace Brarovo.Front.Api.KzAlcoholPlugin.Services;

internal interface INomenclatureService
{
    IReadOnlyCollection<NomenclatureItemModel> GetNomenclature();
    int SynchronizeNomenclature();
}
