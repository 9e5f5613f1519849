/*
 * Holds which remote-control actions a client allows and how permission requests and custom
 * notifications behave. It moves these values between three forms: the dialog's properties, an XML
 * element tagged RC_WhatToAllowSettings, and registry values added to an installer package. OnLoad
 * reads the element's attributes into fields. OnOk writes the fields back through the inherited
 * InitXmlDoc, AppendAttribute and FinalizeXmlDoc calls, and BuildMsi turns the same fields into
 * registry values through Pm.msiApi. Booleans are stored as "true"/"false" text in XML and as 1/0
 * in the registry. Both writers emit Draw, Reboot, Chat and the inactivity timeout as fixed
 * values.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using System.IO;

namespace ClientConfig
{
    // Client Property Sheet stuff
    /*********************************************
	 * What to Allow DataObject
	 * *******************************************/
    public class WhatToAllowDataObject : ClientConfigDataObject
    {
        private bool _remoteControl;
        private bool _draw;
        private bool _reboot;
        private bool _chat;
        private bool _fileTransfer;
        private bool _remoteExecute;
        private bool _remoteExecuteAsAdmin;
        private int _permission;
        private bool _askAll;
        private bool _setting;
        private bool _viewOnly;

        /// <summary>
        /// Defaults allow every action except running as admin, with Permission 0. tagName selects
        /// the element that OnOk writes and OnLoad reads.
        /// </summary>
        public WhatToAllowDataObject()
        {
            _remoteControl = true;
            _draw = true;
            _reboot = true;
            _chat = true;
            _fileTransfer = true;
            _remoteExecute = true;
            _remoteExecuteAsAdmin = false;
            _permission = 0;
            _askAll = false;
            _setting = false;
            _viewOnly = false;
            tagName = "RC_WhatToAllowSettings";
        }

        public bool RemoteControl
        {
            get { return _remoteControl; }
            set { _remoteControl = value; }
        }
        public bool Draw
        {
            get { return _draw; }
            set { _draw = value; }
        }
        public bool Reboot
        {
            get { return _reboot; }
            set { _reboot = value; }
        }
        public bool Chat
        {
            get { return _chat; }
            set { _chat = value; }
        }
        public bool FileTransfer
        {
            get { return _fileTransfer; }
            set { _fileTransfer = value; }
        }
        public bool RemoteExecute
        {
            get { return _remoteExecute; }
            set { _remoteExecute = value; }
        }
        public bool RemoteExecuteAsAdmin
        {
            get { return _remoteExecuteAsAdmin; }
            set { _remoteExecuteAsAdmin = value; }
        }
        /// <summary>
        /// Kept as an integer and written unchanged both as the Permission attribute and as the
        /// Permission Required registry value.
        /// </summary>
        public int Permission
        {
            get { return _permission; }
            set { _permission = value; }
        }
        public bool AskAll
        {
            get { return _askAll; }
            set { _askAll = value; }
        }
        public bool Setting
        {
            get { return _setting; }
            set { _setting = value; }
        }
        public bool ViewOnly
        {
            get { return _viewOnly; }
            set { _viewOnly = value; }
        }
        public int RequestPermissionTimeout
        {
            get { return _requestPermissionTimeout; }
            set { _requestPermissionTimeout = value; }
        }

        /// <summary>
        /// Defaults to 20 and is written unchanged as the RequestPermissionTimeout attribute and
        /// the Request Permission Timeout registry value.
        /// </summary>
        private int _requestPermissionTimeout=20;

        /// <summary>
        /// Exposes _useCustomNotification. OnOk saves it as UseCustomNotification, and BuildMsi
        /// checks it before writing any custom text.
        /// </summary>
        public bool UseCustomNotifiacton
        {
            get { return _useCustomNotification; }
            set { _useCustomNotification = value; }
        }
        public string CustomViewNotification
        {
            get { return _customViewNotification; }
            set { _customViewNotification = value; }
        }
        public string CustomChatNotification
        {
            get { return _customChatNotification; }
            set { _customChatNotification = value; }
        }
        public string CustomRemoteExecuteNotification
        {
            get { return _customRemoteExecuteNotification; }
            set { _customRemoteExecuteNotification = value; }
        }
        public string CustomFileTransNotification
        {
            get { return _customFileTransNotification; }
            set { _customFileTransNotification = value; }
        }
        public string CustomRebootNotification
        {
            get { return _customRebootNotification; }
            set { _customRebootNotification = value; }
        }
        public string CustomAllPermissionsNotification
        {
            get { return _customAllPermissionsNotification; }
            set { _customAllPermissionsNotification = value; }
        }
        public string CustomRecordNotification
        {
            get { return _customRecordNotification; }
            set { _customRecordNotification = value; }
        }

        /// <summary>
        /// Custom notification texts start empty. BuildMsi writes a text only when this flag is set
        /// and that text is non-empty.
        /// </summary>
        private bool _useCustomNotification = false;
        private string _customViewNotification = string.Empty;
        private string _customChatNotification = string.Empty;
        private string _customRemoteExecuteNotification = string.Empty;
        private string _customFileTransNotification = string.Empty;
        private string _customRebootNotification = string.Empty;
        private string _customAllPermissionsNotification = string.Empty;
        private string _customRecordNotification = string.Empty;

        /// <summary>
        /// Returns false when InitXmlDoc fails. It returns true, with nothing appended, for
        /// inventory-only or patch-only licenses. Otherwise every attribute is appended in order
        /// and FinalizeXmlDoc runs last; if any append throws, FinalizeXmlDoc is skipped and false
        /// is returned.
        /// </summary>
        public override bool OnOk(XmlDocument settings)
        {
            bool bResult = false;

            // init is really finalize - only did it as error returned before init
            if (InitXmlDoc(settings) == false)
            {
                // no endtag necessary - it was written by the code doing the check
                return false;
            }
            if (IsLicenseInventoryOnly() || IsLicensePatchOnly())
            {
                return true;
            }

            try
            {
                AppendAttribute("RemoteControl", _remoteControl ? "true" : "false");
                // Reboot, Chat and Draw are always written as "false", so the _reboot, _chat and
                // _draw values read by OnLoad do not reach the saved settings.
                AppendAttribute("Reboot", "false");
                AppendAttribute("Chat", "false");
                AppendAttribute("FileTransfer", _fileTransfer ? "true" : "false");
                AppendAttribute("RemoteExecute", _remoteExecute ? "true" : "false");
                AppendAttribute("RemoteExecuteAsAdmin", _remoteExecuteAsAdmin ? "true" : "false");
                AppendAttribute("Draw", "false");
                AppendAttribute("Permission", _permission.ToString());
                AppendAttribute("AskAll", _askAll ? "true" : "false");
                AppendAttribute("Setting", _setting ? "true" : "false");
                AppendAttribute("ViewOnly", _viewOnly ? "true" : "false");
                AppendAttribute("RequestPermissionTimeout", _requestPermissionTimeout.ToString());
                // The inactivity timeout is a fixed 10 with no backing field, and OnLoad does not
                // read it back.
                AppendAttribute("InactivityTimeoutMinutes", "10");
                AppendAttribute("UseCustomNotification", _useCustomNotification ? "true" : "false");
                AppendAttribute("CustomViewNotification", _customViewNotification);
                AppendAttribute("CustomChatNotification", _customChatNotification);
                AppendAttribute("CustomRemoteExecuteNotification", _customRemoteExecuteNotification);
                // The attribute is named CustomFileTransferNotification, which is the same name
                // OnLoad reads.
                AppendAttribute("CustomFileTransferNotification", _customFileTransNotification);
                AppendAttribute("CustomRebootNotification", _customRebootNotification);
                AppendAttribute("CustomAllPermissionsNotification", _customAllPermissionsNotification);
                AppendAttribute("CustomRecordNotification", _customRecordNotification);
                FinalizeXmlDoc(); 
                bResult = true;
            }
            catch (System.Exception)
            {
                bResult = false;
            }
            return bResult;
        }

        /// <summary>
        /// Reads every element tagged tagName. Booleans are true only for the exact text "true",
        /// and absent attributes leave fields unchanged, so later elements overwrite earlier ones.
        /// Any exception returns false and keeps the fields read so far.
        /// </summary>
        public override bool OnLoad(XmlDocument settings)
        {
            bool bResult = false;
            try
            {
                XmlNodeList l = settings.GetElementsByTagName(tagName);
                foreach (XmlNode n in l)
                {
                    XmlAttributeCollection c = n.Attributes;
                    XmlNode item = null;

                    item = c.GetNamedItem("RemoteControl"); if (item != null) _remoteControl = item.Value.Equals("true");
                    // Draw, Reboot and Chat are still loaded into fields here, although OnOk and
                    // BuildMsi write fixed values in their place.
                    item = c.GetNamedItem("Draw"); if (item != null) _draw = item.Value.Equals("true");
                    item = c.GetNamedItem("Reboot"); if (item != null) _reboot = item.Value.Equals("true");
                    item = c.GetNamedItem("Chat"); if (item != null) _chat = item.Value.Equals("true");
                    item = c.GetNamedItem("FileTransfer"); if (item != null) _fileTransfer = item.Value.Equals("true");
                    item = c.GetNamedItem("RemoteExecute"); if (item != null) _remoteExecute = item.Value.Equals("true");
                    item = c.GetNamedItem("RemoteExecuteAsAdmin"); if (item != null) _remoteExecuteAsAdmin = item.Value.Equals("true");
                    // Convert.ToInt32 throws on non-numeric text. That ends the load with false
                    // and leaves the rest of this element's attributes unread.
                    item = c.GetNamedItem("Permission"); if (item != null) _permission = System.Convert.ToInt32(item.Value);
                    item = c.GetNamedItem("AskAll"); if (item != null) _askAll = item.Value.Equals("true");
                    item = c.GetNamedItem("Setting"); if (item != null) _setting = item.Value.Equals("true");
                    item = c.GetNamedItem("ViewOnly"); if (item != null) _viewOnly = item.Value.Equals("true");
                    int requestPermissionTimeout = 20;
                    // int.TryParse always assigns its out value, so the initial 20 never survives
                    // a present attribute: "45" gives 45 and "abc" gives 0. An absent attribute
                    // leaves the existing timeout unchanged.
                    item = c.GetNamedItem("RequestPermissionTimeout"); if (item != null) { int.TryParse(item.Value, out requestPermissionTimeout); RequestPermissionTimeout = requestPermissionTimeout; }
                    item = c.GetNamedItem("UseCustomNotification"); if (item != null) _useCustomNotification = item.Value.Equals("true");
                    item = c.GetNamedItem("CustomViewNotification"); if (item != null) _customViewNotification = item.Value;
                    item = c.GetNamedItem("CustomChatNotification"); if (item != null) _customChatNotification = item.Value;
                    item = c.GetNamedItem("CustomRemoteExecuteNotification"); if (item != null) _customRemoteExecuteNotification = item.Value;
                    item = c.GetNamedItem("CustomFileTransferNotification"); if (item != null) _customFileTransNotification = item.Value;
                    item = c.GetNamedItem("CustomRebootNotification"); if (item != null) _customRebootNotification = item.Value;
                    item = c.GetNamedItem("CustomAllPermissionsNotification"); if (item != null) _customAllPermissionsNotification = item.Value;
                    item = c.GetNamedItem("CustomRecordNotification"); if (item != null) _customRecordNotification = item.Value;
                }
                bResult = true;
            }
            catch (System.Exception)
            {
                bResult = false;
            }
            return bResult;
        }

        /// <summary>
        /// Returns false without doing anything when Pm.msiApi is null. Every value goes under one
        /// registry key: booleans as 1 or 0, Permission and the timeout as integers, texts as
        /// strings. An exception from any call returns false.
        /// </summary>
        public override bool BuildMsi()
        {
            bool bResult = false;

            if (Pm.msiApi == null)
                return false;

            try
            {
                // RemoteControl is stored as Allow Takeover. Draw, Reboot and Chat get a fixed 0,
                // matching the fixed "false" that OnOk writes.
                Pm.msiApi.AddRegistryValue("SOFTWARE\\Intel\\CyviVia\\Wuser32", @"Allow Takeover", _remoteControl ? 1 : 0);
                Pm.msiApi.AddRegistryValue("SOFTWARE\\Intel\\CyviVia\\Wuser32", @"Allow Draw", 0);
                Pm.msiApi.AddRegistryValue("SOFTWARE\\Intel\\CyviVia\\Wuser32", @"Allow Reboot", 0);
                Pm.msiApi.AddRegistryValue("SOFTWARE\\Intel\\CyviVia\\Wuser32", @"Allow Chat", 0);
                Pm.msiApi.AddRegistryValue("SOFTWARE\\Intel\\CyviVia\\Wuser32", @"Allow File Transfer", _fileTransfer ? 1 : 0);
                Pm.msiApi.AddRegistryValue("SOFTWARE\\Intel\\CyviVia\\Wuser32", @"Allow Remote Execute", _remoteExecute ? 1 : 0);
                Pm.msiApi.AddRegistryValue("SOFTWARE\\Intel\\CyviVia\\Wuser32", @"Allow Remote Execute As Admin", _remoteExecuteAsAdmin ? 1 : 0);
                Pm.msiApi.AddRegistryValue("SOFTWARE\\Intel\\CyviVia\\Wuser32", @"Permission Required", _permission);
                // AskAll is stored under the name Single Permission.
                Pm.msiApi.AddRegistryValue("SOFTWARE\\Intel\\CyviVia\\Wuser32", @"Single Permission", _askAll ? 1 : 0);
                Pm.msiApi.AddRegistryValue("SOFTWARE\\Intel\\CyviVia\\Wuser32", @"ViewOnly", _viewOnly ? 1 : 0);
                Pm.msiApi.AddRegistryValue("SOFTWARE\\Intel\\CyviVia\\Wuser32", @"Request Permission Timeout", _requestPermissionTimeout);
                Pm.msiApi.AddRegistryValue("SOFTWARE\\Intel\\CyviVia\\Wuser32", @"InactivityTimeoutMinutes", 10);
                // Custom texts are skipped entirely when _useCustomNotification is false, and each
                // empty text is skipped on its own, so an unused slot adds no registry value.
                if (_useCustomNotification)
                {
                    if (!string.IsNullOrEmpty(_customViewNotification))
                    {
                        Pm.msiApi.AddRegistryValue("SOFTWARE\\Intel\\CyviVia\\Wuser32", @"Custom View Notification", _customViewNotification);
                    }
                    if (!string.IsNullOrEmpty(_customChatNotification))
                    {
                        Pm.msiApi.AddRegistryValue("SOFTWARE\\Intel\\CyviVia\\Wuser32", @"Custom Chat Notification", _customChatNotification);
                    }
                    if (!string.IsNullOrEmpty(_customRemoteExecuteNotification))
                    {
                        Pm.msiApi.AddRegistryValue("SOFTWARE\\Intel\\CyviVia\\Wuser32", @"Custom Remote Execute Notification", _customRemoteExecuteNotification);
                    }
                    if (!string.IsNullOrEmpty(_customFileTransNotification))
                    {
                        Pm.msiApi.AddRegistryValue("SOFTWARE\\Intel\\CyviVia\\Wuser32", @"Custom File Transfer Notification", _customFileTransNotification);
                    }
                    if (!string.IsNullOrEmpty(_customRebootNotification))
                    {
                        Pm.msiApi.AddRegistryValue("SOFTWARE\\Intel\\CyviVia\\Wuser32", @"Custom Reboot Notification", _customRebootNotification);
                    }
                    if (!string.IsNullOrEmpty(_customAllPermissionsNotification))
                    {
                        // The all-permissions text is stored under the name Custom Default
                        // Notification.
                        Pm.msiApi.AddRegistryValue("SOFTWARE\\Intel\\CyviVia\\Wuser32", @"Custom Default Notification", _customAllPermissionsNotification);
                    }
                    if (!string.IsNullOrEmpty(_customRecordNotification))
                    {
                        Pm.msiApi.AddRegistryValue("SOFTWARE\\Intel\\CyviVia\\Wuser32", @"Custom Record Notification", _customRecordNotification);
                    }
                }
                // Setting is written after the notifications, as Modify Settings, whether or not
                // custom notifications were used.
                Pm.msiApi.AddRegistryValue("SOFTWARE\\Intel\\CyviVia\\Wuser32", @"Modify Settings", _setting ? 1 : 0);

                bResult = true;
            }
            catch (System.Exception)
            {
                bResult = false;
            }

            return bResult;
        }
    }
}
