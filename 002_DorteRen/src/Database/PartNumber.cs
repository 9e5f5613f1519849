/*
 * Represents a part number record from a database row, linking a manufacturer ID and a part class
 * ID with the part text and description.
 */
using System.Data;
using SolneNix.QuabeRex;

namespace DorteRen.Database
{
	public class PartNumber
	{
		#region Constructors
		/// <summary>
		/// Only Idn gets NOT_EXIST; ManufacturerIdn and PartClassIdn stay 0 when not set or when
		/// their columns are missing.
		/// </summary>
		public PartNumber()
		{
			Idn = QuabeRex.NOT_EXIST;
			IsSystem = false;
		}

		/// <summary>
		/// Each column is read in its own try, so one bad value does not stop the others from
		/// loading.
		/// </summary>
		public PartNumber(System.Data.DataRow dr) : this()
		{
			try
			{
				Idn = System.Convert.ToInt32(dr["DA_PartNumber_Idn"].ToString());
			}
			catch
			{
			}

			try
			{
				ManufacturerIdn = System.Convert.ToInt32(dr["DA_Manufacturer_Idn"].ToString());
			}
			catch
			{
			}

			try
			{
				PartClassIdn = System.Convert.ToInt32(dr["DA_PartClass_Idn"].ToString());
			}
			catch
			{
			}

			try
			{
				IsSystem = string.Compare(dr["IsSystem"].ToString(), "1", true) == 0;
			}
			catch
			{
			}

			try
			{
				Part = dr["PartNumber"].ToString();
			}
			catch
			{
			}

			try
			{
				Description = dr["Description"].ToString();
			}
			catch
			{
			}
		}
		#endregion

		#region Properties
		public int Idn { get; set; }

		public int ManufacturerIdn { get; set; }

		public int PartClassIdn { get; set; }

		public bool IsSystem { get; set; }

		public string Part { get; set; }

		public string Description { get; set; }
		#endregion
	}
}
