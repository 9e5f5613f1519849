/*
 * True while an Exportable is being saved to the database, so export-time hooks can tell a save
 * from an export.
 */
namespace CyviVia.ManagementSuite.Data
{
    public static class ExportableSaveState
    {
        public static bool SavingToDB;
    }
}
