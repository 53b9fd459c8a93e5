/*
 * Holds a product's id and display name, plus a bindable selection flag that raises change
 * notifications.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;

namespace Brarovo.Front.Api.KzAlcoholPlugin.Ui.ViewModels;

internal sealed partial class OpenContainerProductViewModel : ObservableObject
{
    [ObservableProperty]
    private bool isSelected;

    public OpenContainerProductViewModel(Guid productId, string name)
    {
        ProductId = productId;
        Name = name;
    }

    public Guid ProductId { get; }

    public string Name { get; }
}
