/*
 * A tenant of a multi-tenant core (table Tenant): its id and the unique id agents report.
 */
using System;
using System.Data;
using CyviVia.ManagementSuite.Database;

namespace CyviVia.ManagementSuite.UserManagement
{
    public class Tenant
    {
        public Tenant(int id)
        {
            ID = id;
            DataRow row = DBCache.db.ExecuteRowP("SELECT UniqueId FROM Tenant WHERE Tenant_Idn = ?", id);
            UniqueId = row == null || row.IsNull(0) ? null : Convert.ToString(row[0]);
        }

        public int ID { get; private set; }

        public string UniqueId { get; private set; }
    }
}
