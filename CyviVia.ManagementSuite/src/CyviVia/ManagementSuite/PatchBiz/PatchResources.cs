using System.Globalization;

namespace CyviVia.ManagementSuite.PatchBiz
{
    public static class PatchResources
    {
        /// <summary>Three-letter language code of the user interface language (ENU, DEU, ESP, ...).</summary>
        public static string GetThreeLetterLanguage()
        {
            return CultureInfo.CurrentUICulture.ThreeLetterWindowsLanguageName;
        }
    }
}
