/*
 * Plain data holder for a family: a numeric ID, a name and its version list.
 */
using System.Collections.Generic;

namespace Quamenia.ManagementSuite.PatchAutomation.Services.PatchCampaign
{
    public class CalvavexFamily
    {
        public uint FamilyId { get; set; }
        public string FamilyName { get; set; }
        public List<CalvavexVersion> Versions { get; set; }
    }
}
