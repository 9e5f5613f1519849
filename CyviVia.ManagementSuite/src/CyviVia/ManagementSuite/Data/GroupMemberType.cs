/*
 * The kind of item a console group holds (stored as an int in CustomGroup.Type).
 */
namespace CyviVia.ManagementSuite.Data
{
    public enum GroupMemberType
    {
        None = 0,
        Report = 1,
        AgentConfig = 2,
        UDG_CLIENTCONFIG = 3,
    }
}
