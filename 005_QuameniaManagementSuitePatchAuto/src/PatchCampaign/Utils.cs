/*
 * Static helpers for the patch campaign code: the core name of the shared database, enum
 * descriptions, schedule dates built from today or from a monthly Tuesday, patch language lookup
 * and rights checks. GetNextPatchTuesdayWithDelay uses GetPatchTuesdayWithDelay for the current
 * month and, if that moment has already passed, for the following month. The rights properties
 * read the public static right fields, so those fields must be assigned before the properties are
 * checked.
 */
using Quamenia.ManagementSuite.PatchAutomation.Common.Resources;
using Quamenia.ManagementSuite.PatchAutomation.Domain;
using Quamenia.ManagementSuite.PatchAutomation.Services.PatchCampaign;
using CyviVia.ManagementSuite.Database;
using CyviVia.ManagementSuite.PatchBiz;
using CyviVia.ManagementSuite.PatchBiz.Business;
using CyviVia.ManagementSuite.SoftwareDistribution.Business;
using CyviVia.ManagementSuite.UserManagement.Business;
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;


namespace Quamenia.ManagementSuite.PatchAutomation.Services.PatchCampaign
{
    public static class Utils
    {
        public static string CoreName
        {
            get
            {
                Database db = DBCache.db as Database;
                return db.CoreName;
            }
        }

        /// <summary>
        /// Returns the Description attribute text of the enum member, or the member name when the
        /// member has no such attribute.
        /// </summary>
        public static string GetDescription<T>(this T value)
           where T : Enum
        {
            var enumName = Enum.GetName(typeof(T), value);

            var member = typeof(T).GetMember(enumName).FirstOrDefault();

            return member?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? enumName;
        }

        /// <summary>
        /// Starts from midnight today, so 3 days and 02:30 give three days from now at 02:30.
        /// </summary>
        public static DateTime GetDelayInDays(int delayedDays, TimeSpan downloadTimeSpan)
        {
            DateTime currentDate = DateTime.Today;

            return currentDate.AddDays(delayedDays).Add(downloadTimeSpan);
        }

        public static DateTime GetPatchTuesdayWithDelay(int year, int month, int delayedDays, TimeSpan downloadTimeSpan)
        {
            // Asks Util.NthWeekdayOfMonth for Tuesday number 2 of the month, then adds the delay
            // days and the time of day.
            DateTime patchTuesday = Util.NthWeekdayOfMonth(year, month, DayOfWeek.Tuesday, 2);

            return patchTuesday.AddDays(delayedDays).Add(downloadTimeSpan);
        }

        public static DateTime GetNextPatchTuesdayWithDelay(int delayedDays, TimeSpan downloadTimeSpan)
        {
            DateTime currentDate = DateTime.Today;
            DateTime delayedPatchDate = GetPatchTuesdayWithDelay(currentDate.Year, currentDate.Month, delayedDays, downloadTimeSpan);

            // The comparison uses DateTime.Now, so a date earlier today whose time has passed
            // rolls forward; only one month is ever added.
            if (delayedPatchDate < DateTime.Now)
            {
                // Moving past December wraps to January of the next year, so December 2030 rolls
                // to January 2031.
                var month = currentDate.Month + 1;
                var year = currentDate.Year;
                // If this december, next cycle is next january
                if (month == 13)
                {
                    month = 1;
                    year++;
                }
                delayedPatchDate = GetPatchTuesdayWithDelay(year, month, delayedDays, downloadTimeSpan);
            }
            return delayedPatchDate;
        }

        /// <summary>
        /// Without a tag the current three-letter language is used, and ESP in any letter case is
        /// mapped to ESN before the lookup.
        /// </summary>
        public static PatchLanguage GetLanguage(string languageTag = null)
        {
            if (languageTag == null)
            {
                languageTag = CyviVia.ManagementSuite.PatchBiz.PatchResources.GetThreeLetterLanguage();
                if (languageTag.ToUpper() == "ESP")
                    languageTag = "ESN";
            }
            return GetLanguageByTag(languageTag);
        }

        public static string NeutralLanguageName
        {
            get
            {
                // Looks up the tag given by the international language resource and returns that
                // language's name.
                return GetLanguage(Quamenia.ManagementSuite.PatchAutomation.Common.Resources.PatchAutomation.InternationalLanguageTag).LanguageName;
            }
        }

        private static PatchLanguage GetLanguageByTag(string languageTag)
        {
            // A new PatchSources object is created on every lookup.
            var patchSources = new PatchSources();
            return patchSources.FindLanguageByTag(languageTag);
        }

        /// <summary>
        /// These fields are shared by every caller; each Has...Rights property passes one of them,
        /// together with a fixed patch right, to ResolutionFactory.CheckRights.
        /// </summary>
        public static LDMSRights ViewRight;
        public static LDMSRights EditRight;
        public static LDMSRights DeployRight;

        public static bool HasEditRights
        {
            get
            {
                return ResolutionFactory.CheckRights(LDMSRights.LDMS_RIGHTS_PATCH_EDITOR, EditRight);
            }
        }

        public static bool HasViewRights
        {
            get
            {
                return ResolutionFactory.CheckRights(LDMSRights.LDMS_RIGHTS_PATCH_VIEWER, ViewRight);
            }
        }

        public static bool HasDeployRights
        {
            get
            {
                return ResolutionFactory.CheckRights(LDMSRights.LDMS_RIGHTS_PATCH_DEPLOYER, DeployRight);
            }
        }
    }
}
