/*
 * The settings part of a task as kept in task templates (XML).
 */
namespace CyviVia.ManagementSuite.Data
{
    public class OverridesContainer
    {
        public string Overrides;
        public ClientPolicy ClientPolicy = new ClientPolicy();
        public int UI;
        public int TaskType;
    }
}
