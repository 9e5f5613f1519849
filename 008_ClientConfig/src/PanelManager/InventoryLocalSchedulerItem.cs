/*
 * Two local scheduler items for inventory. The Windows item turns on the IP-change and user-login
 * events and sets IPAddressChangedEnabled. The Linux item keeps the base defaults.
 */
using CyviVia.ManagementSuite.Data;
using System.Xml.Serialization;

namespace PanelManager
{
    public class InventoryLocalSchedulerItem : LocalSchedulerItem
    {
        public InventoryLocalSchedulerItem()
            : base()
        {
            _allowIPChangeEvent = true;
            _allowUserLoginEvent = true;
            IPAddressChangedEnabled = true;
        }
    }

    public class LinuxInventoryLocalSchedulerItem : LocalSchedulerItem
    {
        public LinuxInventoryLocalSchedulerItem() : base()
        {
            // don't set anything up here for Linux
        }
    }
}
