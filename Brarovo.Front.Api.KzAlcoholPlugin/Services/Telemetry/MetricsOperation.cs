/*
 * Records an operation's outcome on a pair of counters: success adds 1 to the success counter, and
 * failure adds 1 to the failed counter.
 */
using System.Diagnostics.Metrics;
using Brarovo.Front.Api.KzAlcoholPlugin.Extensions;
using Brarovo.Front.Api.KzAlcoholPlugin.Models;

namespace Brarovo.Front.Api.KzAlcoholPlugin.Services.Telemetry
{
    internal sealed class MetricsOperation : ITelemetryOperation
    {
        private readonly Counter<long> successCounter;
        private readonly Counter<long> failedCounter;

        public MetricsOperation(Counter<long> successCounter, Counter<long> failedCounter)
        {
            this.successCounter = successCounter;
            this.failedCounter = failedCounter;
        }

        /// <summary>
        /// Holds nothing to release; the counters belong to the meter that created them.
        /// </summary>
        public void Dispose()
        {
        }

        public void SetSuccessStatus()
        {
            this.successCounter.Add(1);
        }

        public void SetFailedStatus(OperationErrorCategory category)
        {
            // Tagged with error.category from ToTagValue, so failures on one counter can be split
            // by category. For example, two failures of different categories add 1 each under two
            // tag values.
            this.failedCounter.Add(1, new System.Collections.Generic.KeyValuePair<string, object>("error.category", category.ToTagValue()));
        }
    }
}
