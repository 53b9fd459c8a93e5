/*
 * Tests registration of opened containers through the plug-in's service: a success is stored with
 * status NotWrittenOff, and each invalid input returns its own error.
 */
using Brarovo.Front.Api.KzAlcoholPlugin.Extensions;
using Brarovo.Front.Api.KzAlcoholPlugin.Models;
using Brarovo.Front.Api.KzAlcoholPlugin.Services;
using Xunit;

namespace Brarovo.Front.Api.KzAlcoholPlugin.Tests;

public class RegistrationTests
{
    [Fact]
    public void RegisteredContainerIsStoredAsNotWrittenOff()
    {
        using var front = new Front();
        var service = front.Get<IKzAlcoholService>();
        var productId = Guid.NewGuid();

        var result = service.RegisterOpenedContainer(productId, "0104600439931256215Kzr");

        Assert.True(result.IsSuccess);
        var container = service.FindOpenedContainerByMarkingCode("0104600439931256215Kzr");
        Assert.Equal(productId, container.ProductId);
        Assert.Equal(MarkingCodeStatus.NotWrittenOff, container.MarkingCodeStatus);
    }

    [Fact]
    public void InvalidRegistrationsGiveTheirErrors()
    {
        using var front = new Front();
        var service = front.Get<IKzAlcoholService>();
        // Registered first so the later attempt with USED is a duplicate.
        service.RegisterOpenedContainer(Guid.NewGuid(), "USED");

        // A blank code, an empty product id and a code already registered each fail; the last also
        // has a user message, and only the first container stays stored.
        Assert.Equal(OpenedContainerRegistrationError.MarkingCodeNotSpecified, service.RegisterOpenedContainer(Guid.NewGuid(), "  ").Error);
        Assert.Equal(OpenedContainerRegistrationError.ProductNotSpecified, service.RegisterOpenedContainer(Guid.Empty, "NEW").Error);
        var used = service.RegisterOpenedContainer(Guid.NewGuid(), "USED");
        Assert.Equal(OpenedContainerRegistrationError.MarkingCodeAlreadyUsed, used.Error);
        Assert.Equal("Код маркировки уже зарегистрирован", used.Error.ToUserMessage());
        Assert.Single(service.GetOpenedContainers());
    }
}
