/*
 * Column names of the inventory's computer data, as the console's queries return them.
 */
namespace CyviVia.ManagementSuite.Database
{
    /// <summary>
    /// Each constant must match the column name a query returns. Computer's ID and DisplayName look
    /// values up by these keys, ignoring case.
    /// </summary>
    public static class Bnf
    {
        public static class Computer
        {
            public const string ID = "Computer_Idn";
            public const string DisplayName = "DisplayName";
            public const string DeviceID = "DeviceId";
            public const string Type = "Type";
            public const string PrimaryOwner = "PrimaryOwner";
            public const string HWMonitoringType = "HWMonitoringType";

            /// <summary>
            /// The nested classes group names by inventory area, and their values are the plain
            /// column names, e.g. OSTYPE.
            /// </summary>
            public static class OperatingSystem
            {
                public const string Name = "OSTYPE";
            }

            public static class CyviViaManagement
            {
                /// <summary>
                /// MarkedForUpgrade names the agent-status column that flags a computer whose agent
                /// is marked for upgrade.
                /// </summary>
                public static class AgentStatus
                {
                    public const string MarkedForUpgrade = "MarkedForUpgrade";
                }
            }
        }
    }
}
