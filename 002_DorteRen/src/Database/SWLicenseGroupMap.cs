using System;
using System.Data;
using System.Windows.Forms;
using SolneNix.QuabeRex;

namespace DorteRen.Database
{
    //! Class that maps a DA_SWLicenseGroupMap table entry into a usable object.
    public class SWLicenseGroupMap
    {
        //! Class constructor initializes an empty record.
        public SWLicenseGroupMap()
        {
        }

	    //! Constructor
	    public SWLicenseGroupMap(DataRow dr)
	    {
            try
            {
                this.Idn = Convert.ToInt32(dr["DA_SWLGroupMap_Idn"].ToString());
            }
            catch { }
            try
            {
                this.GroupName = dr["GroupName"].ToString();
            }
            catch {}
            try
            {
                this.GroupValue = dr["GroupValue"].ToString();
            }
            catch { }
	    }

        //! Rule for valid SWLicenseGroupMap records.
        //! A valid record requires a non empty Name and Value member.
	    public bool IsValid
	    {
		    get
		    {
			    if (GroupName == null)
				    return false;
			    if (GroupName.Length == 0)
				    return false;
			    if (GroupValue == null)
				    return false;
			    if (GroupValue.Length == 0)
				    return false;

				    return true;
		    }
	    }

	    //Propeties
        public int Idn { get; set; }
        public string GroupName { get; set; }
        public string GroupValue { get; set; }

    }
}
