/*
 * Adds an IsNull extension to every object, true only for null.
 */
namespace CyviVia.ManagementSuite.SoftwareDistribution.Business
{
    public static class ObjectExtensions
    {
        public static bool IsNull(this object value)
        {
            return value == null;
        }
    }
}
