/*
 * A part of an agent configuration that points at an agent setting (behavior): one element with an
 * enabled flag and the guid of the chosen setting. Older configurations may name the guid
 * attribute differently (behaviorAttr2). Without a chosen setting the type's default is used.
 */
using System;
using System.Xml;
using ClientConfig;
using CyviVia.ManagementSuite.Data;

namespace PanelManager.AgentSettings
{
	public class AgentSettingDataObjectBase : ClientConfigDataObject
	{
		private readonly string _enabledAttr;
		private readonly string _behaviorAttr;
		private readonly string _behaviorAttr2;
		private readonly int _behaviorType;

		public AgentSettingDataObjectBase(string tagName, string enabledAttr, string behaviorAttr, string behaviorAttr2, int behaviorType, ComponentType component)
		{
			this.tagName = tagName;
			_enabledAttr = enabledAttr;
			_behaviorAttr = behaviorAttr;
			_behaviorAttr2 = behaviorAttr2;
			_behaviorType = behaviorType;
			Component = component;
			Enabled = true;
		}

		public bool Enabled { get; set; }

		/// <summary>Guid of the chosen agent setting; null or empty for the type's default.</summary>
		public string BehaviorGuid { get; set; }

		public int BehaviorType { get { return _behaviorType; } }

		public override void SetDefaultValues()
		{
			Enabled = true;
			BehaviorGuid = null;
		}

		public override bool OnLoad(XmlDocument settings)
		{
			XmlNodeList list = settings.GetElementsByTagName(tagName);
			if (list.Count == 0)
				return true;
			XmlElement e = (XmlElement)list[0];
			if (e.HasAttribute(_enabledAttr))
				Enabled = string.Compare(e.GetAttribute(_enabledAttr), "true", true) == 0;
			string guid = e.GetAttribute(_behaviorAttr);
			if (string.IsNullOrEmpty(guid) && !string.IsNullOrEmpty(_behaviorAttr2))
				guid = e.GetAttribute(_behaviorAttr2);
			BehaviorGuid = string.IsNullOrEmpty(guid) ? null : guid;
			OnLoadElement(e);
			return true;
		}

		/// <summary>Reads a subclass's own attributes of the element.</summary>
		protected virtual void OnLoadElement(XmlElement e)
		{
		}

		/// <summary>Writes a subclass's own attributes of the element.</summary>
		protected virtual void OnOkElement()
		{
		}

		public override bool OnOk(XmlDocument settings)
		{
			if (!InitXmlDoc(settings))
				return false;
			AppendAttribute(_enabledAttr, Enabled ? "true" : "false");
			string guid;
			GetAgentSetting(out _, out guid);
			AppendAttribute(_behaviorAttr, guid ?? "");
			OnOkElement();
			FinalizeXmlDoc();
			return true;
		}

		public override bool GetAgentSetting(out int behaviorType, out string behaviorUID)
		{
			behaviorType = _behaviorType;
			behaviorUID = BehaviorGuid;
			if (string.IsNullOrEmpty(behaviorUID))
				behaviorUID = EAgentBehavior.GetDefaultBehaviorID(_behaviorType);
			return !string.IsNullOrEmpty(behaviorUID);
		}
	}
}
