using System;
using System.Xml;
using CyviVia.ManagementSuite;
using System.Globalization;
using CyviVia.ManagementSuite.Data;
using CyviVia.ManagementSuite.Diagnostics;
using System.Windows.Forms;

namespace ClientConfig
{
	/// <summary>
	/// Summary description for ScheduleDataObject.
	/// </summary>
    public class ScheduleDataObject : ClientConfigDataObject
    {
        CyviVia.ManagementSuite.WinConsole.Tools.Scripts.LocalSchedulerListItem _schedulerItem;
        CyviVia.ManagementSuite.WinConsole.Tools.Scripts.LocalSchedulerListItem _ipChangeItem;
        CyviVia.ManagementSuite.WinConsole.Tools.Scripts.LocalSchedulerListItem _userLoggedInItem;

        public ScheduleDataObject()
        {
            SchedulerItem = new CyviVia.ManagementSuite.WinConsole.Tools.Scripts.LocalSchedulerListItem("", "");
            SchedulerItem.RandomDelayHours = 1;

            // We are creating the IPChange and UserLoggedIn because writing out the agent config uses the items to write out the config
            // It beats the other alternatives like getting it from the db or reading it out of the tab page user controls when writing
            // the agent config.
            _ipChangeItem = new CyviVia.ManagementSuite.WinConsole.Tools.Scripts.LocalSchedulerListItem("", "");
            _ipChangeItem.IPAddressChangedEnabled = true;
            // Add default values to entire structure
            _ipChangeItem.FrequencyEnabled = true;
            _ipChangeItem.FrequencyValue = 10;
            _ipChangeItem.FrequencyType = CyviVia.ManagementSuite.Data.LocalSchedulerItem.FrequencyTypeEnum.MINUTE;
            _ipChangeItem.MachineLockedState = CyviVia.ManagementSuite.Data.LocalSchedulerItem.MachineLockedStateFlags.NONE;

            _userLoggedInItem = new CyviVia.ManagementSuite.WinConsole.Tools.Scripts.LocalSchedulerListItem("", "");
            _userLoggedInItem.UserLoginEvent = true;
            // Add default values to entire structure
            _userLoggedInItem.FrequencyEnabled = true;
            _userLoggedInItem.FrequencyValue = 10;
            _userLoggedInItem.FrequencyType = CyviVia.ManagementSuite.Data.LocalSchedulerItem.FrequencyTypeEnum.MINUTE;
            _userLoggedInItem.MachineLockedState = CyviVia.ManagementSuite.Data.LocalSchedulerItem.MachineLockedStateFlags.NONE;
        }

        /// <summary>
        /// Complete LocalSchedulerItem for use when building an agent config.
        /// </summary>
        public CyviVia.ManagementSuite.WinConsole.Tools.Scripts.LocalSchedulerListItem SchedulerItem
        {
            get { return _schedulerItem; }
            set { _schedulerItem = value; }
        }

        // These items and externally controllable properties are required so that the various 
        // pieces control the exact same item as opposed constantly shuffling them around in and out of the database.
        public CyviVia.ManagementSuite.WinConsole.Tools.Scripts.LocalSchedulerListItem IPChangeItem
        {
            get { return _ipChangeItem; }
        }

        public bool IPCheck
        {
            get { return _ipChangeItem.IPAddressChangedEnabled; }
            set { 
                _ipChangeItem.IPAddressChangedEnabled = value; 
            }
        }

 
        public bool UserLoggedIn
        {
            get { return _userLoggedInItem.UserLoginEvent; }
            set { _userLoggedInItem.UserLoginEvent = value; }
        }

        /// <summary>
        /// Gets/Sets the amount of time to delay after login.
        /// This is in hours
        /// </summary>
        public int DelayAfterLogin
        {
            get
            {
                return _userLoggedInItem.RandomDelayChecked == true ? _userLoggedInItem.RandomDelayHours : 0;

            }
            set
            {
                if (value == 0)
                {
                    _userLoggedInItem.RandomDelayChecked = false;
                    _userLoggedInItem.RandomDelayHours = 0;
                    _userLoggedInItem.MinDelayMinutes = 0;
                }
                else
                {
                    _userLoggedInItem.RandomDelayChecked = true;
                    _userLoggedInItem.RandomDelayHours = value;
                    _userLoggedInItem.MinDelayMinutes = 0;
                }
            }
        }




        // These are the parameter strings required to write out the agent config.  
        // There can only be one string required per pair, no minors or majors.

        /// <summary>
        /// Generated the parameter string required for an agent config with the IPChangedItem.
        /// Used when building the agent config.
        /// </summary>
        public string IPChangeSchedulerParams
        {
            get
            {
                return GetLocalSchedulerCommandLine(_ipChangeItem);
            }
        }

        public string UserLoggedInSchedulerParams
        {
            get
            {
                return GetLocalSchedulerCommandLine(_userLoggedInItem);
            }
        }

        public string LocalSchedulerParams
        {
            get
            {
                return GetLocalSchedulerCommandLine( _schedulerItem );
            }
        }
        #region implementation of ManagementModule

        ///////////////////////////////////////////////////////////////////////////////////////////////
        // Functions that control writing the schedule objects to the agent config.
        // Task scheduler 8.7 and 8.8 used 2 additional task scheduler instance.  However that math depended on an unchanging parent tag.
        // Because we may want to add pieces later, the value must never be hardcoded with the tag.  
        // We'll just write out and override the current task scheduler and get the other into the file in some way we can read back.
        // The StartTime is the tricky one since there is no DateTime.Parse() corallary but there is a DateTime.ParseExact
        // which requires a known format.
        public void WriteScheduleItems()
        {
            WriteScheduleItems("0", _schedulerItem );
            WriteScheduleItems("1", _ipChangeItem);
            WriteScheduleItems("2", _userLoggedInItem);
        }

        public void WriteScheduleItems( string itemIdentifier, CyviVia.ManagementSuite.WinConsole.Tools.Scripts.LocalSchedulerListItem schedulerItem)
        {
            // Must put the date out with the format or DateTime.ParseExact will fail.  Adding to write and not hardcoding further
            // If we ever need to add antoher item, we don't need to track down if/where the value was hardcoded.
            string dateTimeformat = "MM/dd/yyyy HH:mm:ss";

            AppendAttribute("StartTime" + itemIdentifier, schedulerItem.StartTime.ToString(dateTimeformat, CultureInfo.InvariantCulture));
            AppendAttribute("DateTimeSpec" + itemIdentifier, dateTimeformat);

            AppendAttribute("FrequencyType" + itemIdentifier, Convert.ToString((int)schedulerItem.FrequencyType));
            AppendAttribute("FrequencyValue" + itemIdentifier, Convert.ToString(schedulerItem.FrequencyValue));
            AppendAttribute("BandwidthType" + itemIdentifier, Convert.ToString((int)schedulerItem.BandwidthType));
            AppendAttribute("BandwidthMachine" + itemIdentifier, schedulerItem.BandwidthMachine);
            AppendAttribute("HourOfDayStart" + itemIdentifier, Convert.ToString(schedulerItem.HourOfDayStart));
            AppendAttribute("HourOfDayEnd" + itemIdentifier, Convert.ToString(schedulerItem.HourOfDayEnd));
            AppendAttribute("DayOfWeekStart" + itemIdentifier, Convert.ToString(schedulerItem.DayOfWeekStart));
            AppendAttribute("DayOfWeekEnd" + itemIdentifier, Convert.ToString(schedulerItem.DayOfWeekEnd));
            AppendAttribute("DayOfMonthStart" + itemIdentifier, Convert.ToString(schedulerItem.DayOfMonthStart));
            AppendAttribute("DayOfMonthEnd" + itemIdentifier, Convert.ToString(schedulerItem.DayOfMonthEnd));

            // These items were not going out correctly, but never appeared to be a problem.
            // Appears that true and false were going out but not being read back in right.
            AppendAttribute("StartTimeEnabled" + itemIdentifier, schedulerItem.StartTimeEnabled.ToString().ToLower());
            AppendAttribute("FrequencyEnabled" + itemIdentifier, schedulerItem.FrequencyEnabled.ToString().ToLower());
            AppendAttribute("BandwidthEnabled" + itemIdentifier, schedulerItem.BandwidthEnabled.ToString().ToLower());
            AppendAttribute("TimeOfDayEnabled" + itemIdentifier, schedulerItem.TimeOfDayEnabled.ToString().ToLower());
            AppendAttribute("DayOfWeekEnabled" + itemIdentifier, schedulerItem.DayOfWeekEnabled.ToString().ToLower());
            AppendAttribute("DayOfMonthEnabled" + itemIdentifier, schedulerItem.DayOfMonthEnabled.ToString().ToLower());
            AppendAttribute("IPAddressChangedEnabled" + itemIdentifier, schedulerItem.IPAddressChangedEnabled.ToString().ToLower());

            // Changed these to cause a correct 8.7 configuration to be written.
            AppendAttribute("MachineLockedState" + itemIdentifier, schedulerItem.MachineLockedState.ToString());
            AppendAttribute("UserLoginEvent" + itemIdentifier, schedulerItem.UserLoginEvent ? "true" : "false");

            // 8.8 configurations write the delay in minutes.  Our schema in localschedulerlistitem stores it in hours.  Translate
            int delayMinutes = schedulerItem.RandomDelayHours * 60;
            AppendAttribute("RandomDelayMinutes" + itemIdentifier, delayMinutes.ToString());
            AppendAttribute("MinimumDelayMinutes" + itemIdentifier, schedulerItem.MinDelayMinutes.ToString());
        }

        /// <summary>
        /// Read the Schduling items from the agent config.
        /// If the unnumbered StartTime attribute exists, an older single scheduler config is being read and
        /// its IP change and user login settings are moved to their own items.
        /// Otherwise the numbered scheduler, IP change and user login items are read individually.
        /// </summary>
        /// <param name="attributes"></param>
        public void ReadScheduleItems(XmlAttributeCollection attributes)
        {
            if (ReadScheduleItems(attributes, "", ref _schedulerItem))
            {
                _ipChangeItem.IPAddressChangedEnabled = _schedulerItem.IPAddressChangedEnabled;
                _userLoggedInItem.UserLoginEvent = _schedulerItem.UserLoginEvent;

                _schedulerItem.IPAddressChangedEnabled = false;
                _schedulerItem.UserLoginEvent = false;
            }
            else
            {
                ReadScheduleItems(attributes, "0", ref _schedulerItem);
                ReadScheduleItems(attributes, "1", ref _ipChangeItem);
                ReadScheduleItems(attributes, "2", ref _userLoggedInItem);
            }
        }

        public bool ReadScheduleItems(XmlAttributeCollection attributes, string itemIdentifier, ref CyviVia.ManagementSuite.WinConsole.Tools.Scripts.LocalSchedulerListItem schedulerItem)
        {
            bool bHasTaskScheduler = false;
            string dateTimeSpec = "";
            XmlNode attribute = attributes.GetNamedItem("DateTimeSpec" + itemIdentifier);
            if (attribute != null) dateTimeSpec = attribute.Value;

            attribute = attributes.GetNamedItem("StartTime" + itemIdentifier);
            if (attribute != null)
            {
                bHasTaskScheduler = true;
                if (!string.IsNullOrEmpty(dateTimeSpec))
                {
                    schedulerItem.StartTime = DateTime.ParseExact(attribute.Value, dateTimeSpec, CultureInfo.InvariantCulture);
                }
                else
                {
                    schedulerItem.StartTime = Convert.ToDateTime(attribute.Value);
                }
            }
            attribute = attributes.GetNamedItem("FrequencyType" + itemIdentifier);
            if (attribute != null) schedulerItem.FrequencyType = (CyviVia.ManagementSuite.Data.LocalSchedulerItem.FrequencyTypeEnum)Convert.ToInt32(attribute.Value);
            attribute = attributes.GetNamedItem("FrequencyValue" + itemIdentifier);
            if (attribute != null) schedulerItem.FrequencyValue = Convert.ToInt32(attribute.Value);
            attribute = attributes.GetNamedItem("BandwidthType" + itemIdentifier);
            if (attribute != null) schedulerItem.BandwidthType = (CyviVia.ManagementSuite.Data.LocalSchedulerItem.BandwidthTypeEnum)Convert.ToInt32(attribute.Value);
            attribute = attributes.GetNamedItem("BandwidthMachine" + itemIdentifier);
            if (attribute != null) schedulerItem.BandwidthMachine = attribute.Value;
            attribute = attributes.GetNamedItem("HourOfDayStart" + itemIdentifier);
            if (attribute != null) schedulerItem.HourOfDayStart = Convert.ToInt32(attribute.Value);
            attribute = attributes.GetNamedItem("HourOfDayEnd" + itemIdentifier);
            if (attribute != null) schedulerItem.HourOfDayEnd = Convert.ToInt32(attribute.Value);
            attribute = attributes.GetNamedItem("DayOfWeekStart" + itemIdentifier);
            if (attribute != null) schedulerItem.DayOfWeekStart = Convert.ToInt32(attribute.Value);
            attribute = attributes.GetNamedItem("DayOfWeekEnd" + itemIdentifier);
            if (attribute != null) schedulerItem.DayOfWeekEnd = Convert.ToInt32(attribute.Value);
            attribute = attributes.GetNamedItem("DayOfMonthStart" + itemIdentifier);
            if (attribute != null) schedulerItem.DayOfMonthStart = Convert.ToInt32(attribute.Value);
            attribute = attributes.GetNamedItem("DayOfMonthEnd" + itemIdentifier);
            if (attribute != null) schedulerItem.DayOfMonthEnd = Convert.ToInt32(attribute.Value);
            attribute = attributes.GetNamedItem("StartTimeEnabled" + itemIdentifier);
            schedulerItem.StartTimeEnabled = (attribute != null) ? attribute.Value.Equals("true") : false;
            attribute = attributes.GetNamedItem("FrequencyEnabled" + itemIdentifier);
            schedulerItem.FrequencyEnabled = (attribute != null) ? attribute.Value.Equals("true") : false;

            schedulerItem.MachineLockedState = CyviVia.ManagementSuite.Data.LocalSchedulerItem.MachineLockedStateFlags.NONE;
            attribute = attributes.GetNamedItem("UserEnabled" + itemIdentifier);
            if (attribute !=  null && attribute.Value.Equals("true"))
            {
                schedulerItem.MachineLockedState= CyviVia.ManagementSuite.Data.LocalSchedulerItem.MachineLockedStateFlags.NO_USER_LOGGED_ON;
            }
            attribute = attributes.GetNamedItem("LoggedInState" + itemIdentifier);
            if (attribute != null)
            {
                LocalSchedulerItem.OldMachineLockedStateEnum machineLockedState;
                if ( System.Enum.TryParse<LocalSchedulerItem.OldMachineLockedStateEnum>(attribute.Value, out machineLockedState) )
                    schedulerItem.MachineLockedState |= CyviVia.ManagementSuite.Data.LocalSchedulerItem.OldMachineStateToNew(machineLockedState);
            }
            attribute = attributes.GetNamedItem("BandwidthEnabled" + itemIdentifier);
            schedulerItem.BandwidthEnabled = (attribute != null) ? attribute.Value.Equals("true") : false;
            attribute = attributes.GetNamedItem("TimeOfDayEnabled" + itemIdentifier);
            schedulerItem.TimeOfDayEnabled = (attribute != null) ? attribute.Value.Equals("true") : false;
            attribute = attributes.GetNamedItem("DayOfWeekEnabled" + itemIdentifier);
            schedulerItem.DayOfWeekEnabled = (attribute != null) ? attribute.Value.Equals("true") : false;
            attribute = attributes.GetNamedItem("DayOfMonthEnabled" + itemIdentifier);
            schedulerItem.DayOfMonthEnabled = (attribute != null) ? attribute.Value.Equals("true") : false;
            attribute = attributes.GetNamedItem("IPAddressChangedEnabled" + itemIdentifier);
            schedulerItem.IPAddressChangedEnabled = (attribute != null) ? attribute.Value.Equals("true") : false;
            attribute = attributes.GetNamedItem("MachineLockedState" + itemIdentifier);
            if (attribute != null)
            {
                LocalSchedulerItem.OldMachineLockedStateEnum machineLockedState;
                if (System.Enum.TryParse<LocalSchedulerItem.OldMachineLockedStateEnum>(attribute.Value, out machineLockedState))
                    schedulerItem.MachineLockedState |= CyviVia.ManagementSuite.Data.LocalSchedulerItem.OldMachineStateToNew(machineLockedState);
            }
            attribute = attributes.GetNamedItem("UserLoginEvent" + itemIdentifier);
            if (attribute != null) schedulerItem.UserLoginEvent = attribute.Value.Equals("true");

            attribute = attributes.GetNamedItem("RandomDelayMinutes" + itemIdentifier);
            if (attribute != null)
            {
                try
                {
                    int delayMinutes = Convert.ToInt32(attribute.Value);
                    schedulerItem.RandomDelayHours = delayMinutes / 60;
                }
                catch
                {
                    // Must never allow an error to prevent the actual item from being
                    // filled in otherwise it can appear as if the scheduler is going out with wrong values.
                }
            }

            attribute = attributes.GetNamedItem("MinimumDelayMinutes" + itemIdentifier);
            if (attribute != null) schedulerItem.MinDelayMinutes = Convert.ToInt32(attribute.Value);

            // enable DELAY AFTER LOGIN checkbox for old configs
            schedulerItem.RandomDelayChecked = schedulerItem.RandomDelayHours > 0;

            return bHasTaskScheduler;
        }

        /// <summary>
        /// Calls our command builder with arguments to produce an actual command line parameter list and completely stuffed LocalSchedulerItem
        /// </summary>
        /// <returns></returns>
        public String  GetLocalSchedulerCommandLine( CyviVia.ManagementSuite.WinConsole.Tools.Scripts.LocalSchedulerListItem listItem )
        {
            return CyviVia.ManagementSuite.WinConsole.Tools.Scripts.LocalSchedulerConfigWizard.GetCommandScriptData(listItem, false, true);
        }

        public LocalSchedulerItem.FrequencyTypeEnum ConvertFrequencyType(string FrequencyUnit)
        {
            string[] types = { "Minute", "Hour", "Day" };
            int num = Array.IndexOf(types, FrequencyUnit);
            if (num == -1)
                num = 2;
            return (LocalSchedulerItem.FrequencyTypeEnum)num;
        }

        #endregion

    }
}
