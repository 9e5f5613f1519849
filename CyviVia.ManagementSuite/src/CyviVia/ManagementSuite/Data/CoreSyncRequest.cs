/*
 * Queue of changes to copy to the other cores (table CoreSyncRequest), read by the core sync
 * service.
 */
using System;
using CyviVia.ManagementSuite.Database;

namespace CyviVia.ManagementSuite.Data
{
    public static class CoreSyncRequest
    {
        /// <summary>Queues one change; a missing object (null) has nothing to copy.</summary>
        public static void Add(Exportable item, CoreSyncActionEnum action)
        {
            if (item == null)
                return;
            DBCache.db.ExecuteNonQueryP(
                "insert into CoreSyncRequest (ObjectType, ObjectGuid, Action, RequestTime) values (?, ?, ?, ?)",
                item.GetType().Name, item.Guid, action.ToString(), DateTime.Now);
        }
    }
}
