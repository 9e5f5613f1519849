/*
 * Usage telemetry of patch automation. Nothing leaves the machine: each event is written to the
 * patch-automation log with its data.
 */
using System.Collections.Generic;
using System.Linq;
using Quamenia.ManagementSuite.PatchAutomation.Telemetry;

namespace Quamenia.ManagementSuite.PatchAutomation.Common.PatchAutomationTelemetry
{
    public class PatchAutomationTelemetry
    {
        public void SendTelemetryData(Telemetry.Telemetry.Component component, Telemetry.Telemetry.Functionality functionality,
            Telemetry.Telemetry.FunctionalityAction action, Dictionary<string, string> data)
        {
            PatchAutomationLog.Log.Info($"Telemetry {component}/{functionality}/{action}: " +
                string.Join("; ", (data ?? new Dictionary<string, string>()).Select(kv => kv.Key + kv.Value)));
        }
    }
}
