/*
 * Languages patch content comes in, by three-letter tag; INTL is the language-neutral content.
 */
using System;
using System.Globalization;
using System.Linq;

namespace CyviVia.ManagementSuite.PatchBiz.Business
{
    public class PatchSources
    {
        public const string InternationalTag = "INTL";

        public PatchLanguage FindLanguageByTag(string tag)
        {
            if (string.Equals(tag, InternationalTag, StringComparison.OrdinalIgnoreCase))
                return new PatchLanguage { Tag = InternationalTag, LanguageName = "International" };
            CultureInfo culture = CultureInfo.GetCultures(CultureTypes.SpecificCultures)
                .FirstOrDefault(c => string.Equals(c.ThreeLetterWindowsLanguageName, tag, StringComparison.OrdinalIgnoreCase));
            return culture == null ? null : new PatchLanguage { Tag = tag, LanguageName = culture.Parent.EnglishName };
        }
    }
}
