/*
 * Holds a list of event configurations for the AlertSettings agent setting, passing its tag,
 * enabled and behavior key names and behavior type to the shared base.
 */
using System.Collections;
using PanelManager.AgentSettings;

namespace ClientConfig
{
	public class EventingDataObject : AgentSettingDataObjectBase 
	{
		private ArrayList _eventConfigList;
		public ArrayList EventConfigList
		{
			get {return this._eventConfigList; }
			set {this._eventConfigList = value; }
		}

		public EventingDataObject() : base("AlertSettings", "AlertSettingsEnabled", "AlertSettingsBehavior", "AlertSettingsBehavior", AlertSettingsBehavior.BEHAVIOR_TYPE, ComponentType.None) 
		{
		}
	}

}
