/*
 * Maps server-install choices between in-memory objects and an XML settings document that holds a
 * commonsettings element and component elements. ServerDataObject supplies the shared attribute
 * names and values, plus SetAttr, which updates an attribute or creates it. Each subclass's OnLoad
 * copies the attributes it owns into fields, and OnOk writes those fields back into the same
 * document in place. Some writers create missing attributes through SetAttr, while others update
 * only attributes that already exist. Every BuildMsi here returns false and adds nothing to a
 * package.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using System.Net.NetworkInformation;

namespace ClientConfig
{
	public class ServerDataObject:ClientConfigDataObject
	{
		/// <summary>
		/// Attribute names and values shared by the subclasses. They are lowercase, and names read
		/// from the document are lowercased before comparison.
		/// </summary>
		public const string csYes="yes";
		public const string csNo="no";
		public const string csTrue="true";
		public const string csFalse="false";
		public const string csSelected="selected";
		public const string csName="name";
		public const string csComponent="component";
		public const string csCommonSettings="commonsettings";
		public const string csGatewayClient="gatewayclient";
		public const string csSpecialOptions="specialoptions";
		public const string csInstallType="installtype";
		public const string csServer="server";
		public const string csDesktop="desktop";

		/// <summary>
		/// Skips an empty name. Otherwise it sets the value if the attribute exists, or creates it
		/// through doc and appends it, so repeated calls update rather than duplicate. Exceptions,
		/// including a null name, are printed to the console and swallowed, so the caller is not
		/// told the write failed.
		/// </summary>
		internal void SetAttr(XmlDocument doc,XmlAttributeCollection list,
			string name,string val)
		{
			try
			{
				if(name.Length>0)
				{
					XmlNode n=list.GetNamedItem(name);
					if(n!=null)
					{
						n.Value=val;
					}
					else
					{
						XmlAttribute n2=doc.CreateAttribute(name);
						n2.Value=val;
						list.Append(n2);
					}
				}
			}
			catch(Exception thrown)
			{
				Console.WriteLine(thrown.Message);
			}
		}

	}

	public class ServerRebootDataObject:ServerDataObject
	{
		public const string csRebootOptions="rebootoptions";
		/// <summary>
		/// Holds the rebootoptions text verbatim; it starts empty and changes only through the
		/// setter or OnLoad.
		/// </summary>
		private string _type=string.Empty;
		public string Type
		{
			get
			{
				return _type;
			}
			set
			{
				_type=value;
			}
		}

		/// <summary>
		/// Uses only the first commonsettings element and updates rebootoptions only if that
		/// attribute already exists. If either is missing, nothing is written and true is still
		/// returned.
		/// </summary>
		public override bool OnOk(XmlDocument settings)
		{
			XmlNodeList l=settings.GetElementsByTagName(ServerDataObject.csCommonSettings);

			if(l!=null&&l.Count>0)
			{
				XmlAttributeCollection c=l.Item(0).Attributes;
				XmlNode n=c.GetNamedItem(ServerRebootDataObject.csRebootOptions);
				if(n!=null)
					n.Value=_type;
			}
			return true;
		}

		/// <summary>
		/// Leaves _type unchanged when there is no commonsettings element or no rebootoptions
		/// attribute.
		/// </summary>
		public override bool OnLoad(XmlDocument settings)
		{
			XmlNodeList l=settings.GetElementsByTagName(ServerDataObject.csCommonSettings);

			if(l!=null&&l.Count>0)
			{
				XmlAttributeCollection c=l.Item(0).Attributes;
				XmlNode n=c.GetNamedItem(ServerRebootDataObject.csRebootOptions);
				if(n!=null)
					_type=n.Value;
			}
			return true;
		}

		/// <summary>
		/// Returns false, meaning nothing is built for this page.
		/// </summary>
		public override bool BuildMsi()
		{
			// not needed here as installation does our work

			return false;//no need to build
		}
	
	}

	public class ServerComponentsDataObject:ServerDataObject
	{
		private bool _gateway_client=false;
		private bool _defaultAgents = true;
		private bool _rc=true;
		private bool _mirror_driver=false;
		private bool _patch=true;
		private bool _swd=true;
		private bool _monitoring=true;
		/// <summary>
		/// Starts true, so installtype is written as server unless the dialog or OnLoad clears it.
		/// </summary>
		private bool _server=true;

		public bool GatewayClient
		{
			get{return _gateway_client;}
			set{_gateway_client=value;}
		}

		public bool InstallDefaultAgents
		{
			get { return _defaultAgents; }
			set { _defaultAgents = value; }
		}

		public bool InstallRemoteControl
		{
			get{return _rc;}
			set{_rc=value;}
		}

		public bool InstallMirrorDriver
		{
			get{return _mirror_driver;}
			set{_mirror_driver=value;}
		}

		public bool InstallPatch
		{
			get{return _patch;}
			set{_patch=value;}
		}

		public bool InstallSoftwareDistribution
		{
			get{return _swd;}
			set{_swd=value;}
		}

		public bool InstallMonitoring
		{
			get{return _monitoring;}
			set{_monitoring=value;}
		}

		public bool Server
		{
			get{return _server;}
			set{_server=value;}
		}

		/// <summary>
		/// In the first commonsettings element, only attributes that already exist are written:
		/// specialoptions becomes gatewayclient or empty, and installtype becomes server or
		/// desktop. Each component element is then matched by lowercased name and gets selected set
		/// to yes or no. Other names, such as inventory or noblanker, are left alone.
		/// </summary>
		public override bool OnOk(XmlDocument settings)
		{
			XmlNodeList l=settings.GetElementsByTagName(ServerDataObject.csCommonSettings);

			if(l!=null&&l.Count>0)
			{
				XmlAttributeCollection c=l.Item(0).Attributes;
				XmlNode n=c.GetNamedItem(ServerDataObject.csSpecialOptions);
				if(n!=null)
				{
					if(_gateway_client)
						n.Value=ServerDataObject.csGatewayClient;
					else
						n.Value=string.Empty;
				}
				n=c.GetNamedItem(ServerDataObject.csInstallType);
				if(n!=null)
				{
					if(Server)
						n.Value=ServerDataObject.csServer;
					else
						n.Value=ServerDataObject.csDesktop;
				}
			}
			l=settings.GetElementsByTagName(ServerDataObject.csComponent);
			foreach(XmlNode n in l)
			{
				XmlAttributeCollection c=n.Attributes;
				XmlNode name=c.GetNamedItem(ServerDataObject.csName);
				XmlNode sel=c.GetNamedItem(ServerDataObject.csSelected);
				// Components missing either the name or the selected attribute are skipped rather
				// than given one.
				if(name==null||sel==null)
					continue;
				switch(name.Value.ToLower())
				{
					case "rc":
						sel.Value=_rc?ServerDataObject.csYes:ServerDataObject.csNo;
						break;
					case "ldmirror":
						sel.Value=_mirror_driver?ServerDataObject.csYes:ServerDataObject.csNo;
						break;
					case "monitoring":
						sel.Value=_monitoring?ServerDataObject.csYes:ServerDataObject.csNo;
						break;
					case "patch":
						sel.Value=_patch?ServerDataObject.csYes:ServerDataObject.csNo;
						break;
					case "swd":
						sel.Value=_swd?ServerDataObject.csYes:ServerDataObject.csNo;
						break;
				}
			}
			return true;
		}

		/// <summary>
		/// Gateway client is true only when specialoptions is exactly gatewayclient and is cleared
		/// otherwise. _server, by contrast, changes only when installtype exists.
		/// </summary>
		public override bool OnLoad(XmlDocument settings)
		{
			XmlNodeList l=settings.GetElementsByTagName(ServerDataObject.csCommonSettings);

			if(l!=null&&l.Count>0)
			{
				XmlAttributeCollection c=l.Item(0).Attributes;
				XmlNode n=c.GetNamedItem(ServerDataObject.csSpecialOptions);
				if(n!=null&&n.Value==ServerDataObject.csGatewayClient)
					this._gateway_client=true;
				else
				{
					this._gateway_client=false;
				}
				n=c.GetNamedItem(ServerDataObject.csInstallType);
				// For example, installtype="desktop" sets _server false, while an absent
				// installtype keeps its current value (true by default).
				if(n!=null&&n.Value==ServerDataObject.csServer)
					this._server=true;
				else if(n!=null)
					this._server=false;
			}
			l=settings.GetElementsByTagName(ServerDataObject.csComponent);
			foreach(XmlNode n in l)
			{
				XmlAttributeCollection c=n.Attributes;
				XmlNode name=c.GetNamedItem(ServerDataObject.csName);
				// Components with an absent or empty name are ignored. For known names, a missing
				// selected attribute counts as disabled, and the value is compared
				// case-insensitively, so "YES" enables.
				if(name!=null&&name.Value!=null&&name.Value!=string.Empty)
				{
					XmlNode sel=c.GetNamedItem(ServerDataObject.csSelected);
					string val=null;
					if(sel!=null)
						val=sel.Value;
					bool enabled=(val!=null&&val.ToLower()==ServerDataObject.csYes)?true:false;

					switch(name.Value.ToLower())
					{
						case "rc":
							this._rc=enabled;
						break;
						case "ldmirror":
							this._mirror_driver=enabled;
						break;
						case "monitoring":
							this._monitoring=enabled;
						break;
						case "patch":
							this._patch=enabled;
						break;
						case "swd":
							this._swd=enabled;
						break;
					}
				}
			}
			return true;
		}

		public override bool BuildMsi()
		{
			// not needed here as installation does our work

			return false;
		}
	}

	/// <summary>
	/// Extends ServerScheduledDataObject, whose OnOk and OnLoad run first, with ComponentName
	/// telling it which component is handled. Adds the inventory component's updatemethod
	/// attribute, stored as manual or auto.
	/// </summary>
	public class ServerInventoryDataObject:ServerScheduledDataObject
	{
		public const string csInventory="inventory";
		public const string csUpdateMethod="updatemethod";
		public const string csManual="manual";
		public const string csAuto="auto";

		private bool _manual_update=true;
		public bool ManualUpdate
		{
			get{return _manual_update;}
			set{_manual_update=value;}
		}

		public override string ComponentName
		{
			get{return ServerInventoryDataObject.csInventory;}
		}

		public override bool OnOk(XmlDocument settings)
		{
			// The base result is ignored, so this method returns true regardless of it.
			base.OnOk (settings);
			XmlNodeList l=settings.GetElementsByTagName(ServerDataObject.csComponent);
			foreach(XmlElement n in l)
			{
				XmlAttributeCollection c=n.Attributes;
				string name=n.GetAttribute(ServerDataObject.csName);
				// GetAttribute returns an empty string when name is absent, so ToLower is safe.
				// The loop stops at the first inventory component, and SetAttr creates
				// updatemethod if it is missing.
				if(name.ToLower()==ServerInventoryDataObject.csInventory.ToLower())
				{
					this.SetAttr(settings,c,ServerInventoryDataObject.csUpdateMethod,(ManualUpdate==true)?ServerInventoryDataObject.csManual:ServerInventoryDataObject.csAuto);
					break;
				}
			}
			return true;
		}

		public override bool OnLoad(XmlDocument settings)
		{
			base.OnLoad (settings);
			XmlNodeList l=settings.GetElementsByTagName(ServerDataObject.csComponent);
			foreach(XmlElement n in l)
			{
				XmlAttributeCollection c=n.Attributes;
				string name=n.GetAttribute(ServerDataObject.csName);
				if(name.ToLower()==ServerInventoryDataObject.csInventory.ToLower())
				{
					// Only updatemethod is acted on. ManualUpdate becomes true only for "manual"
					// in any letter case, so "auto" or any other text gives false. Without the
					// attribute, ManualUpdate keeps its value.
					foreach(XmlAttribute attr in c)
					{
						switch(attr.Name.ToLower())
						{
							case ServerInventoryDataObject.csUpdateMethod:
								this.ManualUpdate=(attr.Value.ToLower().ToString()==ServerInventoryDataObject.csManual)?true:false;
								break;
						}
					}
					break;
				}
			}
			return true;
		}

		public override bool BuildMsi()
		{
			return false;
		}
	}

	/// <summary>
	/// Handles two component elements: rc, whose attributes carry security settings and indicator
	/// placement, and noblanker, whose selected flag is the inverse of InstallBlanker.
	/// </summary>
	public class ServerRemoteControlDataObject:ServerDataObject
	{
		public const string csRemoteControl="rc";
		public const string csSecurityType="securitytype";
		public const string csLDBlanker="noblanker";
		public const string csSecurityGroups="securitygroups";
		public const string csViewOnlyGroups="viewonlygroups";
		public const string csFloatingDesktop="floatingdesktop";
		public const string csFloatingAlways="floatingalways";
		public const string csSystemTray="systemtray";
		public const string csSystemAlways="systemalways";

		private bool _floatingDesktop=false;
		private bool _floatingAlways=false;
		private bool _systemTray=true;
		private bool _systemAlways=true;
		private string _security_type=string.Empty;
		private string _security_groups=string.Empty;
		private string _viewonly_groups=string.Empty;
		private bool _install_blanker=true;

		public bool FloatingDesktop
		{
			get{return _floatingDesktop;}
			set{_floatingDesktop=value;}
		}
		public bool FloatingAlways
		{
			get{return _floatingAlways;}
			set{_floatingAlways=value;}
		}
		public bool SystemTray
		{
			get{return _systemTray;}
			set{_systemTray=value;}
		}
		public bool SystemAlways
		{
			get{return _systemAlways;}
			set{_systemAlways=value;}
		}
		public string SecurityType
		{
			get{return _security_type;}
			set{_security_type=value;}
		}
		public string SecurityGroups
		{
			get{return _security_groups;}
			set{_security_groups=value;}
		}
		public string ViewOnlyGroups
		{
			get{return _viewonly_groups;}
			set{_viewonly_groups=value;}
		}
		public bool InstallBlanker
		{
			get{return _install_blanker;}
			set{_install_blanker=value;}
		}

		/// <summary>
		/// Missing attributes are created through SetAttr, and every rc and noblanker element in
		/// the document is written, not just the first.
		/// </summary>
		public override bool OnOk(XmlDocument settings)
		{
			XmlNodeList l=settings.GetElementsByTagName(ServerDataObject.csComponent);
			foreach(XmlElement n in l)
			{
				XmlAttributeCollection c=n.Attributes;
				string name=n.GetAttribute(ServerDataObject.csName);
				if(name.ToLower()==ServerRemoteControlDataObject.csRemoteControl)
				{
					this.SetAttr(settings,c,ServerRemoteControlDataObject.csSecurityType,this.SecurityType);
					this.SetAttr(settings,c,ServerRemoteControlDataObject.csSecurityGroups,this._security_groups);
					this.SetAttr(settings,c,ServerRemoteControlDataObject.csViewOnlyGroups,this._viewonly_groups);
					this.SetAttr(settings,c,ServerRemoteControlDataObject.csFloatingDesktop,(this.FloatingDesktop==true)?ServerDataObject.csTrue:ServerDataObject.csFalse);
					this.SetAttr(settings,c,ServerRemoteControlDataObject.csFloatingAlways,(this.FloatingAlways==true)?ServerDataObject.csTrue:ServerDataObject.csFalse);
					this.SetAttr(settings,c,ServerRemoteControlDataObject.csSystemTray,(this.SystemTray==true)?ServerDataObject.csTrue:ServerDataObject.csFalse);
					this.SetAttr(settings,c,ServerRemoteControlDataObject.csSystemAlways,(this.SystemAlways==true)?ServerDataObject.csTrue:ServerDataObject.csFalse);
				}
				else if(name.ToLower()==ServerRemoteControlDataObject.csLDBlanker)
				{
					// The component is named noblanker, so installing the blanker means leaving it
					// unselected: InstallBlanker true writes selected="no", and false writes
					// "yes".
					this.SetAttr(settings,c,ServerDataObject.csSelected,(this.InstallBlanker==true)?ServerDataObject.csNo:ServerDataObject.csYes);
				}
			}
			return true;
		}

		/// <summary>
		/// Strings are copied verbatim. Booleans are true only for the exact lowercase text "true",
		/// so "True" loads as false, and absent attributes keep their current values.
		/// </summary>
		public override bool OnLoad(XmlDocument settings)
		{
			XmlNodeList l=settings.GetElementsByTagName(ServerDataObject.csComponent);
			foreach(XmlElement n in l)
			{
				XmlAttributeCollection c=n.Attributes;
				string name=n.GetAttribute(ServerDataObject.csName);
				if(name.ToLower()==ServerRemoteControlDataObject.csRemoteControl)
				{
					XmlNode attr=c.GetNamedItem(ServerRemoteControlDataObject.csSecurityType);
					if(attr!=null)
						this.SecurityType=attr.Value;
					XmlNode attr2=c.GetNamedItem(ServerRemoteControlDataObject.csSecurityGroups);
					if(attr2!=null)
						this._security_groups=attr2.Value;
					XmlNode attr3=c.GetNamedItem(ServerRemoteControlDataObject.csViewOnlyGroups);
					if(attr3!=null)
						this._viewonly_groups=attr3.Value;
					attr=c.GetNamedItem(ServerRemoteControlDataObject.csFloatingDesktop);
					if(attr!=null)
						this.FloatingDesktop=(attr.Value==ServerDataObject.csTrue)?true:false;
					attr=c.GetNamedItem(ServerRemoteControlDataObject.csFloatingAlways);
					if(attr!=null)
						this.FloatingAlways=(attr.Value==ServerDataObject.csTrue)?true:false;
					attr=c.GetNamedItem(ServerRemoteControlDataObject.csSystemTray);
					if(attr!=null)
						this.SystemTray=(attr.Value==ServerDataObject.csTrue)?true:false;
					attr=c.GetNamedItem(ServerRemoteControlDataObject.csSystemAlways);
					if(attr!=null)
						this.SystemAlways=(attr.Value==ServerDataObject.csTrue)?true:false;
				}
				else if(name.ToLower()==ServerRemoteControlDataObject.csLDBlanker)
				{
					// InstallBlanker is true only when selected is exactly "no"; "yes", "No" or
					// any other text gives false. A missing attribute keeps the current value.
					XmlNode attr=c.GetNamedItem(ServerDataObject.csSelected);
					if(attr!=null)
						this.InstallBlanker=(attr.Value==ServerDataObject.csNo)?true:false;
				}
			}
			return true;
		}

		public override bool BuildMsi()
		{
			// not needed here as installation does our work

			return false;
		}
	}
}
