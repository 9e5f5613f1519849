/*
 * A content filter (table FilterDefinition): an item passes when its severity is at least
 * MinimumSeverity and, where Platform/Category are set, it has that platform/category.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyviVia.ManagementSuite.Data;
using CyviVia.ManagementSuite.PatchBiz.XML;

namespace CyviVia.ManagementSuite.PatchBiz
{
    public class FilterDefinition : Exportable
    {
        [EColumn] public bool IsPatchCampaignFilter { get; set; }
        [EColumn] public int MinimumSeverity { get; set; }
        [EColumn] public string Platform { get; set; }
        [EColumn] public string Category { get; set; }

        public static FilterDefinition GetById(int id)
        {
            return LoadFromDB(typeof(FilterDefinition), id) as FilterDefinition;
        }

        public static List<FilterDefinition> LoadAllFilters()
        {
            return EnumerateInDB(typeof(FilterDefinition)).Cast<FilterDefinition>().ToList();
        }

        public static void DeleteFilters(List<FilterDefinition> filters)
        {
            foreach (FilterDefinition f in filters)
                f.DeleteFromDB();
        }

        public bool Save(bool failIfCoresDontMatch)
        {
            return !string.IsNullOrEmpty(SaveToDB(failIfCoresDontMatch, DBLoadSaveLevel.All));
        }

        public bool DoesFilterApply(VulnerabilityXML vulnerability, PatchContentHelper helper)
        {
            return vulnerability.Severity >= MinimumSeverity
                && (string.IsNullOrEmpty(Platform) || string.Equals(Platform, vulnerability.Platform, StringComparison.OrdinalIgnoreCase))
                && (string.IsNullOrEmpty(Category) || string.Equals(Category, vulnerability.Category, StringComparison.OrdinalIgnoreCase));
        }
    }
}
