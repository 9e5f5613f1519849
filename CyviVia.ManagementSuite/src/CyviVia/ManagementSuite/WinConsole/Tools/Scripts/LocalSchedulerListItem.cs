/*
 * A local-scheduler schedule as the console's script tools list it: a schedule with a name and the
 * command it runs.
 */
using CyviVia.ManagementSuite.Data;

namespace CyviVia.ManagementSuite.WinConsole.Tools.Scripts
{
    public class LocalSchedulerListItem : LocalSchedulerItem
    {
        public LocalSchedulerListItem(string name, string command)
        {
            Name = name;
            Command = command;
            _allowIPChangeEvent = true;
            _allowUserLoginEvent = true;
        }

        public string Name { get; set; }

        public string Command { get; set; }
    }
}
