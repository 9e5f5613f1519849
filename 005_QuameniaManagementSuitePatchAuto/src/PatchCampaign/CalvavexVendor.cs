/*
 * Plain data holder for a vendor: a numeric ID, a name and its family list.
 */
using System.Collections.Generic;

namespace Quamenia.ManagementSuite.PatchAutomation.Services.PatchCampaign
{
    public class CalvavexVendor
    {
        public uint VendorId { get; set; }
        public string VendorName { get; set; }
        public List<CalvavexFamily> Families { get; set; }
    }
}
