/*
 * Represents a part class record read from a database row, with its ID, name, system flag and
 * class type.
 */
using SolneNix.QuabeRex;

namespace DorteRen.Database
{
	public class PartClass
	{
		#region Definitions
		public enum PARTCLASSTYPE
		{
			ASSETCONTROL = 0,
			COMPUTER = 1,
			SOFTWARE = 2
		}
		#endregion

		#region Constructors
		/// <summary>
		/// Name stays null until it is set.
		/// </summary>
		public PartClass()
		{
			Idn = QuabeRex.NOT_EXIST;
			IsSystem = false;
			ClassType = PARTCLASSTYPE.ASSETCONTROL;
		}

		public PartClass(System.Data.DataRow dr) : this()
		{
			try
			{
				Idn = System.Convert.ToInt32(dr["DA_PartClass_Idn"].ToString());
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
				// Only the text "1" sets IsSystem; "0", "True" or an empty cell leave it false.
				IsSystem = string.Compare(dr["IsSystem"].ToString(), "1", true) == 0;
			}
			catch
			{
			}

			try
			{
				// Reset before the read, so a missing column or any code other than 1 or 2 yields
				// ASSETCONTROL.
				ClassType = PARTCLASSTYPE.ASSETCONTROL;
				string s = dr["ClassType"].ToString();
				if (string.Compare(s, "1", true) == 0)
					ClassType = PARTCLASSTYPE.COMPUTER;
				else if (string.Compare(s, "2", true) == 0)
					ClassType = PARTCLASSTYPE.SOFTWARE;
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

		public PARTCLASSTYPE ClassType { get; set; }
		#endregion
	}
}
