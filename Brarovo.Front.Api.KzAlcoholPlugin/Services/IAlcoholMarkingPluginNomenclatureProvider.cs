/*
 * Declares a single call that returns nomenclature items as a NomenclatureSourceResult.
 */
using Brarovo.Front.Api.KzAlcoholPlugin.Models;

namespace Brarovo.Front.Api.KzAlcoholPlugin.Services;

internal interface IAlcoholMarkingPluginNomenclatureProvider
{
    NomenclatureSourceResult GetNomenclatureItems();
}
