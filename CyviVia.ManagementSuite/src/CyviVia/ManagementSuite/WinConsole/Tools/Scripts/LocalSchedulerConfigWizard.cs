/*
 * Turns a local-scheduler schedule into the argument list of the agent's local scheduler
 * (LocalSch.exe): /freq= seconds between runs, /start= first run, then one filter per enabled
 * condition and one switch per enabled event.
 */
using System.Collections.Generic;
using System.Globalization;
using CyviVia.ManagementSuite.Data;

namespace CyviVia.ManagementSuite.WinConsole.Tools.Scripts
{
    public static class LocalSchedulerConfigWizard
    {
        private static int Seconds(LocalSchedulerItem.FrequencyTypeEnum type, int value)
        {
            switch (type)
            {
                case LocalSchedulerItem.FrequencyTypeEnum.MINUTE: return value * 60;
                case LocalSchedulerItem.FrequencyTypeEnum.Hour: return value * 3600;
                case LocalSchedulerItem.FrequencyTypeEnum.Weekly: return value * 7 * 86400;
                case LocalSchedulerItem.FrequencyTypeEnum.Monthly: return value * 30 * 86400;
                default: return value * 86400;
            }
        }

        /// <summary>
        /// The scheduler arguments for the schedule; with includeCommand the item's command comes
        /// first (/exe=), and with forAgentConfig the start time is written in the invariant
        /// culture so agents of every language read it.
        /// </summary>
        public static string GetCommandScriptData(LocalSchedulerItem item, bool includeCommand, bool forAgentConfig)
        {
            List<string> args = new List<string>();
            LocalSchedulerListItem listItem = item as LocalSchedulerListItem;
            if (includeCommand && listItem != null && !string.IsNullOrEmpty(listItem.Command))
                args.Add("/exe=\"" + listItem.Command + "\"");
            if (item.FrequencyEnabled)
                args.Add("/freq=" + Seconds(item.FrequencyType, item.FrequencyValue));
            if (item.StartTimeEnabled)
                args.Add("/start=\"" + item.StartTime.ToString("MM/dd/yyyy HH:mm:ss", forAgentConfig ? CultureInfo.InvariantCulture : CultureInfo.CurrentCulture) + "\"");
            if (item.TimeOfDayEnabled)
                args.Add(string.Format("/hours={0}|{1}", item.HourOfDayStart, item.HourOfDayEnd));
            if (item.DayOfWeekEnabled)
                args.Add(string.Format("/weekdays={0}|{1}", item.DayOfWeekStart, item.DayOfWeekEnd));
            if (item.DayOfMonthEnabled)
                args.Add(string.Format("/monthdays={0}|{1}", item.DayOfMonthStart, item.DayOfMonthEnd));
            if (item.BandwidthEnabled)
                args.Add(string.Format("/bw={0}|{1}", (int)item.BandwidthType, item.BandwidthMachine));
            if (item.MachineLockedState != LocalSchedulerItem.MachineLockedStateFlags.NONE)
                args.Add("/state=" + (int)item.MachineLockedState);
            if (item.IPAddressChangedEnabled)
                args.Add("/ipaddr");
            if (item.UserLoginEvent)
                args.Add("/userlogin");
            if (item.RandomDelayChecked && item.RandomDelayHours > 0)
                args.Add("/rand=" + item.RandomDelayHours * 3600);
            if (item.MinDelayMinutes > 0)
                args.Add("/mindelay=" + item.MinDelayMinutes * 60);
            return string.Join(" ", args);
        }
    }
}
