/*
 * The product version this build is: licence keys are checked for it.
 */
namespace DorteRen.Licensing
{
    public static class CurrentProductVersion
    {
        public const PRODUCTVERSION CURRENTVERSION = PRODUCTVERSION.v1106;
    }
}
