/*
 * One schedule of the agent's local scheduler: when a task runs (start time, repeat frequency),
 * the conditions it waits for (hours, week days, month days, bandwidth, machine lock state) and the
 * events that also start it (IP address change, user login), with a random delay.
 */
using System;

namespace CyviVia.ManagementSuite.Data
{
    public class LocalSchedulerItem
    {
        public enum FrequencyTypeEnum { MINUTE = 0, Hour = 1, Daily = 2, Weekly = 3, Monthly = 4, DailyHours = 5 }

        public enum BandwidthTypeEnum { None = 0, Ras = 1, WAN = 2, LAN = 3 }

        [Flags]
        public enum MachineLockedStateFlags { NONE = 0, NO_USER_LOGGED_ON = 1, USER_LOGGED_ON = 2, DESKTOP_LOCKED = 4, SCREENSAVER_ON = 8 }

        public enum OldMachineLockedStateEnum { None = 0, NoUserLoggedOn = 1, UserLoggedOn = 2, DesktopLocked = 3, ScreenSaverOn = 4 }

        /// <summary>Whether the IP-change and user-login events may start this schedule.</summary>
        protected bool _allowIPChangeEvent = false;
        protected bool _allowUserLoginEvent = false;

        private bool _ipAddressChangedEnabled;
        private bool _userLoginEvent;

        [BehaviorPair] public DateTime StartTime { get; set; } = DateTime.Today;
        [BehaviorPair] public bool StartTimeEnabled { get; set; }
        [BehaviorPair(PairName = "Timed_Enabled")] public bool FrequencyEnabled { get; set; }
        [BehaviorPair] public FrequencyTypeEnum FrequencyType { get; set; } = FrequencyTypeEnum.Daily;
        [BehaviorPair] public int FrequencyValue { get; set; } = 1;
        [BehaviorPair] public bool BandwidthEnabled { get; set; }
        [BehaviorPair] public BandwidthTypeEnum BandwidthType { get; set; }
        [BehaviorPair] public string BandwidthMachine { get; set; } = "";
        [BehaviorPair] public bool TimeOfDayEnabled { get; set; }
        [BehaviorPair] public int HourOfDayStart { get; set; }
        [BehaviorPair] public int HourOfDayEnd { get; set; } = 23;
        [BehaviorPair] public bool DayOfWeekEnabled { get; set; }
        [BehaviorPair] public int DayOfWeekStart { get; set; }
        [BehaviorPair] public int DayOfWeekEnd { get; set; } = 6;
        [BehaviorPair] public bool DayOfMonthEnabled { get; set; }
        [BehaviorPair] public int DayOfMonthStart { get; set; } = 1;
        [BehaviorPair] public int DayOfMonthEnd { get; set; } = 31;
        [BehaviorPair] public MachineLockedStateFlags MachineLockedState { get; set; }
        [BehaviorPair] public int RandomDelayHours { get; set; }
        [BehaviorPair] public bool RandomDelayChecked { get; set; }
        [BehaviorPair] public int MinDelayMinutes { get; set; }

        /// <summary>Run when the machine's IP address changes (only where the schedule allows that event).</summary>
        [BehaviorPair]
        public bool IPAddressChangedEnabled
        {
            get { return _ipAddressChangedEnabled; }
            set { _ipAddressChangedEnabled = value; }
        }

        /// <summary>Run when a user logs in.</summary>
        [BehaviorPair]
        public bool UserLoginEvent
        {
            get { return _userLoginEvent; }
            set { _userLoginEvent = value; }
        }

        public static MachineLockedStateFlags OldMachineStateToNew(OldMachineLockedStateEnum old)
        {
            switch (old)
            {
                case OldMachineLockedStateEnum.NoUserLoggedOn: return MachineLockedStateFlags.NO_USER_LOGGED_ON;
                case OldMachineLockedStateEnum.UserLoggedOn: return MachineLockedStateFlags.USER_LOGGED_ON;
                case OldMachineLockedStateEnum.DesktopLocked: return MachineLockedStateFlags.DESKTOP_LOCKED;
                case OldMachineLockedStateEnum.ScreenSaverOn: return MachineLockedStateFlags.SCREENSAVER_ON;
                default: return MachineLockedStateFlags.NONE;
            }
        }
    }
}
