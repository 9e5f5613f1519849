using CyviVia.ManagementSuite.Data;

namespace CyviVia.ManagementSuite.SoftwareDistribution.Business
{
    /// <summary>A computer targeted by a task (its Computer_Idn and display name).</summary>
    public class TargetMachine : Target
    {
        public TargetMachine(MACHINE_DATA machine) : this(null, machine, true)
        {
        }

        public TargetMachine(MACHINE_DATA machine, bool resolveType) : this(null, machine, resolveType)
        {
        }

        /// <param name="parent">The tree node the target was picked from (null when none).</param>
        public TargetMachine(object parent, MACHINE_DATA machine, bool resolveType)
        {
            Id = machine.objid;
            Name = machine.szDisplayName;
            Type = resolveType || machine.szType != null ? machine.szType ?? "Computer" : "Computer";
        }

        public string Type { get; private set; }
    }
}
