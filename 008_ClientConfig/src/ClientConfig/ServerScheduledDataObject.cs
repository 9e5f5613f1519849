/*
 * A server component whose task runs on a schedule: the schedule is kept as attributes
 * (FrequencyType, FrequencyValue, FrequencyEnabled) of the configuration's component element
 * whose name is ComponentName.
 */
using System;
using System.Xml;
using CyviVia.ManagementSuite.Data;
using CyviVia.ManagementSuite.WinConsole.Tools.Scripts;

namespace ClientConfig
{
	public class ServerScheduledDataObject : ServerDataObject
	{
		/// <summary>
		/// The schedule starts with empty names, and OnLoad keeps its current values for any
		/// attribute the element lacks.
		/// </summary>
		private LocalSchedulerListItem _schedule = new LocalSchedulerListItem("", "");

		public LocalSchedulerListItem Schedule
		{
			get { return _schedule; }
		}

		/// <summary>
		/// While the name is empty, FindComponent matches the first component element whose name
		/// attribute is empty or missing, since GetAttribute returns an empty string for a missing
		/// attribute.
		/// </summary>
		public virtual string ComponentName
		{
			get { return ""; }
		}

		private XmlElement FindComponent(XmlDocument settings)
		{
			foreach (XmlElement n in settings.GetElementsByTagName(csComponent))
				if (string.Compare(n.GetAttribute(csName), ComponentName, true) == 0)
					return n;
			return null;
		}

		public override bool OnOk(XmlDocument settings)
		{
			XmlElement n = FindComponent(settings);
			// Without a matching element nothing is written, and the save reports failure.
			if (n == null)
				return false;
			SetAttr(settings, n.Attributes, "FrequencyType", ((int)_schedule.FrequencyType).ToString());
			SetAttr(settings, n.Attributes, "FrequencyValue", _schedule.FrequencyValue.ToString());
			SetAttr(settings, n.Attributes, "FrequencyEnabled", _schedule.FrequencyEnabled ? csTrue : csFalse);
			return true;
		}

		public override bool OnLoad(XmlDocument settings)
		{
			XmlElement n = FindComponent(settings);
			// A missing element is not an error when loading; the schedule keeps its current
			// values.
			if (n == null)
				return true;
			// Convert.ToInt32 throws on text that is not a number, and only the exact csTrue text
			// turns FrequencyEnabled on.
			if (n.HasAttribute("FrequencyType")) _schedule.FrequencyType = (LocalSchedulerItem.FrequencyTypeEnum)Convert.ToInt32(n.GetAttribute("FrequencyType"));
			if (n.HasAttribute("FrequencyValue")) _schedule.FrequencyValue = Convert.ToInt32(n.GetAttribute("FrequencyValue"));
			if (n.HasAttribute("FrequencyEnabled")) _schedule.FrequencyEnabled = n.GetAttribute("FrequencyEnabled") == csTrue;
			return true;
		}
	}
}
