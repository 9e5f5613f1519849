/*
 * Rights a console user can hold.
 */
namespace CyviVia.ManagementSuite.UserManagement.Business
{
    public enum LDMSRights
    {
        AllBehaviors,
        LDMS_RIGHTS_PATCH_VIEWER,
        LDMS_RIGHTS_PATCH_EDITOR,
        LDMS_RIGHTS_PATCH_DEPLOYER,
    }
}
