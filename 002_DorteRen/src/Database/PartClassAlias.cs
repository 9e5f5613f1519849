/*
 * Represents an alias of a part class read from a database row; ParentClass holds the ID of the
 * class it belongs to.
 */
using System;
using SolneNix.QuabeRex;

namespace DorteRen.Database
{
	public class PartClassAlias
	{
		#region Constructors
		public PartClassAlias()
		{
			Idn = QuabeRex.NOT_EXIST;
			// ParentClass keeps NOT_EXIST when the DA_PartClass_Idn column is missing or not a
			// number.
			ParentClass = QuabeRex.NOT_EXIST;
			IsSystem = false;
		}

		public PartClassAlias(System.Data.DataRow dr) : this()
		{
			try
			{
				Idn = Convert.ToInt32(dr["DA_PartClass_Alias_Idn"].ToString());
			}
			catch
			{
			}

			try
			{
				Name = dr["ClassName"].ToString();
			}
			catch
			{
			}

			try
			{
				// Exact match against "1"; any other text leaves IsSystem false.
				IsSystem = dr["IsSystem"].ToString() == "1" ;
			}
			catch
			{
			}

			try
			{
				ParentClass = Convert.ToInt32(dr["DA_PartClass_Idn"].ToString());
			}
			catch
			{
			}
		}
		#endregion

		#region Properties
		public int Idn { get; set; }

		public string Name { get; set; }

		public bool IsSystem { get; set; }

		public int ParentClass { get; set; }
		#endregion
	}
}
