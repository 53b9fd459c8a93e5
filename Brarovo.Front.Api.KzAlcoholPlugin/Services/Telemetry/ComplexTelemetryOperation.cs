/*
 * Fans one operation's outcome out to several telemetry operations. An instance with no operations
 * does nothing and logs nothing; the collector hands out such an instance when metrics are off.
 * Otherwise each status call is forwarded to every operation in order, and one log line records
 * that telemetry was written.
 */
using System;
using Brarovo.Front.Api.KzAlcoholPlugin.Models;

namespace Brarovo.Front.Api.KzAlcoholPlugin.Services.Telemetry
{
    internal sealed class ComplexTelemetryOperation : ITelemetryOperation
    {
        private readonly ITelemetryOperation[] operations;
        private readonly ILog logger;

        public ComplexTelemetryOperation(ILog logger, params ITelemetryOperation[] operations)
        {
            this.operations = operations;
            this.logger = logger;
        }

        public void Dispose()
        {
            foreach (var operation in operations)
            {
                operation.Dispose();
            }
        }

        public void SetSuccessStatus()
        {
            if (operations.Length == 0)
            {
                return;
            }

            try
            {
                // The loop runs inside the try, so an exception from one operation skips the
                // remaining operations and is logged as a warning instead of reaching the caller.
                foreach (var operation in operations)
                {
                    operation.SetSuccessStatus();
                }

                logger.Info("Telemetry was written for operation success");
            }
            catch (Exception ex)
            {
                logger.Warn("Telemetry error (operation.success): " + ex.Message);
            }
        }

        public void SetFailedStatus(OperationErrorCategory category)
        {
            if (operations.Length == 0)
            {
                return;
            }

            try
            {
                foreach (var operation in operations)
                {
                    operation.SetFailedStatus(category);
                }

                logger.Info("Telemetry was written for operation failed");
            }
            catch (Exception ex)
            {
                logger.Warn("Telemetry error (operation.failed): " + ex.Message);
            }
        }
    }
}
