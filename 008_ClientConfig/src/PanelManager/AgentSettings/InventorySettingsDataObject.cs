/*
 * The inventory agent setting of an agent configuration (element InventorySettings, attribute
 * InventorySettingsBehavior). Behavior gives the setting itself: the chosen one, the type's
 * default, or a new one with default values; a setting that was asked for is saved with the
 * configuration. On Windows the agent's local scheduler gets the inventory scan on that setting's
 * schedule (Inventory Scanner Post Copy, EXEC20).
 */
using System;
using ClientConfig;
using CyviVia.ManagementSuite.Data;
using CyviVia.ManagementSuite.WinConsole.Tools.Scripts;

namespace PanelManager.AgentSettings
{
	public class InventorySettingsDataObject : AgentSettingDataObjectBase
	{
		private InventorySettingsBehavior _behavior;

		public InventorySettingsDataObject() : base("InventorySettings", "InventorySettingsEnabled", "InventorySettingsBehavior", "InventoryBehavior", InventorySettingsBehavior.BEHAVIOR_TYPE, ComponentType.None)
		{
		}

		public InventorySettingsBehavior Behavior
		{
			get
			{
				if (_behavior == null)
				{
					int type;
					string guid;
					GetAgentSetting(out type, out guid);
					_behavior = AgentBehavior.FindWithGuid(type, guid) as InventorySettingsBehavior;
					if (_behavior == null)
						_behavior = new InventorySettingsBehavior();
				}
				return _behavior;
			}
			set { _behavior = value; }
		}

		public override void SetDefaultValues()
		{
			base.SetDefaultValues();
			_behavior = null;
		}

		public override bool RequiresDotNet
		{
			get { return true; }
		}

		public override bool OnOk(System.Xml.XmlDocument settings)
		{
			if (_behavior != null)
			{
				string guid = _behavior.SaveToDB(false, DBLoadSaveLevel.System);
				if (!string.IsNullOrEmpty(guid))
					BehaviorGuid = guid;
			}
			return base.OnOk(settings);
		}

		public override bool UpdateIni(string iniFileName)
		{
			if (!Enabled)
				return true;
			LocalSchedulerItem schedule = Behavior.LocalSchedulerSettings;
			string scanArgs = InventorySettingsBehavior.GetLDIScanCommandLine(true, false, true, InventorySettingsBehavior.SoftwareScanOption.UseSettings, false, false);
			string exec = string.Format("%DEST%\\LocalSch.exe, /exe=\"%DEST%\\LDIScn32.exe\" /args=\"{0}\" {1} /taskid=1, INSTALLONLY",
				scanArgs.Trim(), LocalSchedulerConfigWizard.GetCommandScriptData(schedule, false, true));
			INIParser parser = new INIParser(iniFileName, "Inventory Scanner Post Copy");
			parser.csWritePrivateProfileString("EXEC20", exec);
			return true;
		}
	}
}
