/*
 * Scan kinds of the state monitor and their display texts (SCAN_TEXT is indexed by SCAN or POS_TEXT).
 */
namespace SolneNix.Utility
{
    public static class ISM
    {
        public enum SCAN { INVENTORY, SOFTWARE, DEPLOYSUCCESS, DEPLOYFAILURE }

        public static readonly string[] SCAN_TEXT = { "Inventory Scan", "Software Scan", "Deploy Success", "Deploy Failure", "Deploy" };
    }

    public enum POS_TEXT { DEPLOY_TEXT = 4 }
}
