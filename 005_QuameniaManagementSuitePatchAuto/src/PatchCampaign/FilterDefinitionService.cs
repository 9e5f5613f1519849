/*
 * Thin wrapper that passes filter definition lookup, listing, saving and bulk deletion on to the
 * static and instance methods of FilterDefinition. Its only rule of its own is that id 0 yields a
 * new filter instead of a stored one.
 */
using CyviVia.ManagementSuite.PatchBiz;
using System.Collections.Generic;

namespace Quamenia.ManagementSuite.PatchAutomation.Services.PatchCampaign
{
    public class FilterDefinitionService: IFilterDefinitionService
    {
        public FilterDefinition GetByIdOrCreate(int filterDefinitionIdn)
        {
            // Id 0 means no stored filter, so a new object flagged as a patch campaign filter is
            // returned instead of one loaded by id.
            if (filterDefinitionIdn == 0)
                return new FilterDefinition() { IsPatchCampaignFilter = true };
            else
                return FilterDefinition.GetById(filterDefinitionIdn);

        }

        public bool Save(FilterDefinition filter)
        {
            return filter.Save(false);
        }


        public List<FilterDefinition> GetAll()
        {
            return FilterDefinition.LoadAllFilters();
        }

        public void DeleteFilters(List<FilterDefinition> filtersToDelete)
        {
            FilterDefinition.DeleteFilters(filtersToDelete);
        }
    }
}
