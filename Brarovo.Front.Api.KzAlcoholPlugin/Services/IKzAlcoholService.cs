/*
 * Declares the contract for opened containers: registering one from a product id and a marking
 * code, listing all of them, and finding one by its code.
 */
using System;
using System.Collections.Generic;
using Brarovo.Front.Api.KzAlcoholPlugin.Models;

namespace Brarovo.Front.Api.KzAlcoholPlugin.Services;

/// <summary>
/// Регистрация и поиск открытых емкостей.
/// </summary>
internal interface IKzAlcoholService
{
    CreateOpenedContainerResult RegisterOpenedContainer(Guid productId, string markingCode);
    IReadOnlyCollection<OpenedContainerModel> GetOpenedContainers();
    OpenedContainerModel FindOpenedContainerByMarkingCode(string markingCode);
}
