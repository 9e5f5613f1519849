/*
 * One licensed feature as the licence manager found it.
 */
namespace CyviVia.ManagementSuite.Database
{
    public class License
    {
        public License(string feature, string version, bool isAuthorized)
        {
            Feature = feature;
            Version = version;
            IsAuthorized = isAuthorized;
        }

        public string Feature { get; private set; }
        public string Version { get; private set; }
        public bool IsAuthorized { get; private set; }
    }
}
