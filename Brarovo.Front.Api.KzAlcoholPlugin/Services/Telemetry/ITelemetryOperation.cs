/*
 * Declares a disposable telemetry operation that is marked either successful or failed with an
 * OperationErrorCategory.
 */
using System;
using Brarovo.Front.Api.KzAlcoholPlugin.Models;

namespace Brarovo.Front.Api.KzAlcoholPlugin.Services.Telemetry;

internal interface ITelemetryOperation : IDisposable
{
    void SetSuccessStatus();
    void SetFailedStatus(OperationErrorCategory category);
}
