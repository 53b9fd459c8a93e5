/*
 * Immutable holder for a single name passed in at construction.
 */
namespace Brarovo.Front.Api.KzAlcoholPlugin.Ui.ViewModels
{
    internal sealed class NomenclatureItemViewModel
    {
        public NomenclatureItemViewModel(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
