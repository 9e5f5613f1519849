/*
 * Maps a software product to an LDAP group, with a group type and a lookup type, read from a
 * database row.
 */
using System.Data;
using SolneNix.QuabeRex;

namespace DorteRen.Database
{
	public class ProductLDAPGroupItem
	{
		#region definitions
		public enum GROUPTYPE
		{
			USAGE = 1,
			DISPOSITION = 2
		}

		public enum LOOKUPTYPE
		{
			LDAP = 1,
			QUERY = 2
		};
		#endregion

		#region constructors
		public ProductLDAPGroupItem()
		{
			// LookupType is not set here and starts at 0, which is not one of its declared
			// members.
			Type = GROUPTYPE.USAGE;
		}

		public ProductLDAPGroupItem(System.Data.DataRow dr) : this()
		{
			try
			{
				Idn = System.Convert.ToInt32(dr["MP_ProductLDAPGr_Idn"].ToString());
			}
			catch
			{
			}

			try
			{
				Product = dr["SoftwareProduct"].ToString();
			}
			catch
			{
			}

			try
			{
				LDAPGroup = dr["LDAPGroup"].ToString();
			}
			catch
			{
			}

			try
			{
				// The number is cast without a range check, so an unlisted value such as 5 is
				// stored as it is. Unreadable text leaves the default from the parameterless
				// constructor.
				int grType = System.Convert.ToInt32(dr["GroupType"].ToString());
				Type = (GROUPTYPE)grType;
			}
			catch
			{
			}

			try
			{
				int lkType = System.Convert.ToInt32(dr["LookupType"].ToString());
				LookupType = (LOOKUPTYPE)lkType;
			}
			catch
			{
			}
		}
		#endregion

		#region
		public string Product { get; set; }

		public string LDAPGroup { get; set; }

		public int Idn { get; set; }

		public GROUPTYPE Type { get; set; }

		public LOOKUPTYPE LookupType { get; set; }
		#endregion
	}
}
