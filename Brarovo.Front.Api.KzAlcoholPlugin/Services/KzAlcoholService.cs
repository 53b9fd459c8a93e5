/*
 * Registers opened containers, each a product paired with a marking code, and exposes the stored
 * ones as models. RegisterOpenedContainer validates its input and stores a new entity with status
 * NotWrittenOff. It reports the outcome both as a result value and through a telemetry operation.
 * The lookups map storage entities through OpenedContainerModel.CreateFrom.
 */
namespace Brarovo.Front.Api.KzAlcoholPlugin.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Brarovo.Front.Api.KzAlcoholPlugin.Data;
    using Brarovo.Front.Api.KzAlcoholPlugin.Data.Entity;
    using Brarovo.Front.Api.KzAlcoholPlugin.Models;
    using Brarovo.Front.Api.KzAlcoholPlugin.Services.Telemetry;

    /// <inheritdoc/>
    internal sealed class KzAlcoholService : IKzAlcoholService
    {
        #region Поля

        /// <summary>
        /// Адаптер хранилища плагина.
        /// </summary>
        private readonly IKzAlcoholPluginStorage storage;

        /// <summary>
        /// Сервис телеметрии.
        /// </summary>
        private readonly ITelemetryService telemetry;

        /// <summary>
        /// Механизм логирования.
        /// </summary>
        private readonly ILog logger;

        #endregion

        #region Конструкторы

        /// <inheritdoc />
        public KzAlcoholService(
            IKzAlcoholPluginStorage storage,
            ITelemetryService telemetry,
            ILog logger) 
        {
            this.storage = storage;
            this.telemetry = telemetry;
            this.logger = logger;
        }

        #endregion

        #region Методы

        /// <inheritdoc/>
        public CreateOpenedContainerResult RegisterOpenedContainer(Guid productId, string markingCode)
        {
            // The using block disposes the operation on every return path, after its status has
            // been set.
            using (var operation = this.telemetry.StartOperation("container.opened"))
            {
                // The marking code is checked first, so a call with a blank code and Guid.Empty as
                // the product reports MarkingCodeNotSpecified.
                if (string.IsNullOrWhiteSpace(markingCode))
                {
                    operation.SetFailedStatus(OperationErrorCategory.MarkingCodeNotSpecified);
                    return CreateOpenedContainerResult.Failure(OpenedContainerRegistrationError.MarkingCodeNotSpecified);
                }

                if (productId == Guid.Empty)
                {
                    operation.SetFailedStatus(OperationErrorCategory.ProductNotSpecified);
                    return CreateOpenedContainerResult.Failure(OpenedContainerRegistrationError.ProductNotSpecified);
                }

                // The registration time is local time from DateTime.Now.
                var entity = new OpenedContainerEntityItem(
                    productId,
                    markingCode,
                    DateTime.Now,
                    MarkingCodeStatus.NotWrittenOff);

                // A false result from storage is reported as a code already in use. The warning
                // leaves out the code itself.
                if (!this.storage.TryAddOpenedContainer(entity))
                {
                    operation.SetFailedStatus(OperationErrorCategory.MarkingCodeAlreadyUsed);
                    this.logger.Warn("Attempted to register an already used marking code.");
                    return CreateOpenedContainerResult.Failure(OpenedContainerRegistrationError.MarkingCodeAlreadyUsed);
                }

                operation.SetSuccessStatus();
                return CreateOpenedContainerResult.Success();
            }
        }

        /// <inheritdoc/>
        public IReadOnlyCollection<OpenedContainerModel> GetOpenedContainers()
        {
            // Materialized with ToList, so callers get a finished list rather than a lazy query
            // over storage.
            return this.storage.GetOpenedContainers()
                .Select(OpenedContainerModel.CreateFrom)
                .ToList();
        }

        /// <inheritdoc/>
        public OpenedContainerModel FindOpenedContainerByMarkingCode(string markingCode)
        {
            var container = this.storage.FindOpenedContainerByMarkingCode(markingCode);
            // Returns null when storage finds no container for the code.
            return container == null ? null : OpenedContainerModel.CreateFrom(container);
        }

        #endregion
    }
}
