using CyviVia.ManagementSuite.Data;

namespace Quamenia.ManagementSuite.PatchAutomation.Domain.Common
{
    /// <summary>The task group that holds the repair-task groups of all campaigns, made on first use.</summary>
    public static class RepairTaskGroupHelper
    {
        public const string RepairTaskGroupName = "Patch campaigns";

        /// <summary>ID of the parent group: the console user's own for a private campaign, else the public one.</summary>
        public static int GetRepairTaskGroupParentID(bool campaignPrivate, int consoleUserId)
        {
            int ownerId = campaignPrivate ? consoleUserId : 1;
            var existing = Exportable.LoadFromDBByFilter(typeof(ETaskUserGroup), DBLoadSaveLevel.Shallow,
                "e.Name = ? AND e.ConsoleUser_Idn = ? AND e.parentID = 0", RepairTaskGroupName, ownerId);
            if (existing.Count > 0)
                return existing[0].ID;
            var group = new ETaskUserGroup { Name = RepairTaskGroupName, OwnerID = ownerId, parentID = 0 };
            return string.IsNullOrEmpty(group.SaveToDB()) ? 0 : group.ID;
        }
    }
}
