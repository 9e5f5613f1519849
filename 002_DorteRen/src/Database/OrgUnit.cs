/*
 * Each class turns one database row into a plain object with settable properties: a business unit,
 * one of its attribute values, a hierarchy level, or a unit type. OrgUnit's row constructor reads
 * the unit's own row and then builds one OrgValue per row of a second table, so any failure in a
 * value row aborts the whole unit. Required key columns holding DBNull raise ArgumentException.
 * Optional columns fall back to the field defaults. Integer columns are read by converting the
 * cell to a string and parsing it, so a non-numeric cell throws FormatException instead.
 */
using System;

namespace DorteRen.Database
{
    /// <summary>
    /// An organizational unit and its attribute values.
    /// </summary>
    public class OrgUnit
    {
        #region Member Variables
        /// <summary>
        /// Key fields start at the NOT_EXIST sentinel, so an object built with the empty
        /// constructor reports no ID, parent or type until one is assigned.
        /// </summary>
        int m_ID                = SolneNix.QuabeRex.QuabeRex.NOT_EXIST;
        string m_Name           = "";
        /// <summary>
        /// Stays null unless the row constructor receives a values table with at least one row, so
        /// callers must handle a null array as well as a filled one.
        /// </summary>
        OrgValue[] m_Values     = null;
        bool m_Imported         = false;
        int m_ParentID          = SolneNix.QuabeRex.QuabeRex.NOT_EXIST;
        DateTime m_Last         = DateTime.MinValue;
        int m_iType             = SolneNix.QuabeRex.QuabeRex.NOT_EXIST;
        #endregion

        #region Properties
		/// <summary>
		/// The organizational type of this unit
		/// </summary>
		public int OrgType
		{
			get { return m_iType; }
			set { m_iType = value; }
		}

		/// <summary>
		/// When this unit was last imported
		/// </summary>
        public DateTime LastImport
        {
            get { return m_Last; }
            set { m_Last = value; }
        }
        /// <summary>
        /// The ID from HR xml data
        /// </summary>
        public int ID
        {
            get { return m_ID; }
            set { m_ID = value; }
        }
        /// <summary>
        /// The name of the unit
        /// </summary>
        public string Name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }
        /// <summary>
        /// The attributes about this unit
        /// </summary>
        public OrgValue[] Values
        {
            get { return m_Values; }
            set { m_Values = value; }
        }
        /// <summary>
        /// Whether this unit was imported
        /// </summary>
        public bool Imported
        {
            get { return m_Imported; }
            set { m_Imported = value; }
        }
        /// <summary>
        /// The ID of the parent unit
        /// </summary>
        public int ParentID
        {
            get { return m_ParentID; }
            set { m_ParentID = value; }
        }
        #endregion
        /// <summary>
        /// Generic constructor
        /// </summary>
        public OrgUnit()
        {
        }
        /// <summary>
        /// Constructor to assign variables when data is provided as a datarow
        /// </summary>
        /// <param name="orgs">Datarow of the OrgUnit</param>
        /// <param name="values">OrgValue records of the units</param>
        public OrgUnit(System.Data.DataRow orgs, System.Data.DataTable values)
        {
            // This guard must come first, because every column lookup below would otherwise fail
            // on a null row.
            if (orgs == null)
                throw new System.ArgumentException("Cannot pass in a null value", "orgs");

            // ID, name and parent are required. A DBNull in any of them stops construction before
            // the attribute values are read.
            if (System.Convert.IsDBNull(orgs["MP_BU_Maps_Idn"]))
                throw new System.ArgumentException("ID cannot be null in record.", "orgs");
            m_ID = System.Convert.ToInt32(orgs["MP_BU_Maps_Idn"].ToString());

			if (System.Convert.IsDBNull(orgs["BUName"]))
				throw new System.ArgumentException("Name cannot be null in record.", "orgs");
			m_Name = orgs["BUName"].ToString();

			if (System.Convert.IsDBNull(orgs["Parent_Idn"]))
				throw new System.ArgumentException("Parent ID cannot be null in record.", "orgs");
			m_ParentID = System.Convert.ToInt32(orgs["Parent_Idn"].ToString());

			// LastImported is optional. DBNull becomes DateTime.MinValue, which is the same value
			// as the field default for a unit that has never been imported.
			if (System.Convert.IsDBNull(orgs["LastImported"]))
				m_Last = DateTime.MinValue;
			else
				m_Last = System.Convert.ToDateTime(orgs["LastImported"].ToString());

			// A DBNull in Imported leaves the flag false. Any nonzero number counts as imported,
			// so both 1 and 2 set it to true.
			if(!System.Convert.IsDBNull(orgs["Imported"]))
			{
				int l = System.Convert.ToInt32(orgs["Imported"].ToString());
				if (l == 0)
					m_Imported = false;
				else
					m_Imported = true;
			}

			// Add the organizational unit type
			try
			{
				// A missing column or a DBNull cell makes the parse throw. The empty catch
				// swallows that, so OrgType stays at NOT_EXIST.
				m_iType = System.Convert.ToInt32(orgs["MP_BU_OrgType_Idn"].ToString());
			}
			catch
			{
			}
			// Make sure we have attribute values
            if (values == null || values.Rows.Count == 0)
                return;

            // Store the values
            m_Values = new OrgValue[values.Rows.Count];
            // One OrgValue is created per row, in table order. Each row's MapID is not compared
            // with this unit's ID.
            for (int i = 0; i < values.Rows.Count; i++)
            {
                // If a value row lacks its IDs, the exception leaves this constructor, so no
                // half-built unit reaches the caller.
                m_Values[i] = new OrgValue(values.Rows[i]);
            }
        }
    }

    /// <summary>
    /// Attributes about an Org Unit
    /// </summary>
    public class OrgValue
    {
        #region Member Variables
        /// <summary>
        /// Both IDs stay at NOT_EXIST unless the row constructor fills them.
        /// </summary>
        int m_ID        = SolneNix.QuabeRex.QuabeRex.NOT_EXIST;
        string m_Value  = "";
		int m_MapID		= SolneNix.QuabeRex.QuabeRex.NOT_EXIST;
        #endregion

        #region Properties
        /// <summary>
        /// ID in database
        /// </summary>
        public int ID
        {
            get { return m_ID; }
            set { m_ID = value; }
        }
        /// <summary>
        /// AttributeValue
        /// </summary>
        public string Value
        {
            get { return m_Value; }
            set { m_Value = value; }
        }
		/// <summary>
		/// ID of the unit this value belongs to
		/// </summary>
		public int MapID
		{
			get { return m_MapID; }
			set { m_MapID = value; }
		}
        #endregion

        /// <summary>
        /// Generic constructor
        /// </summary>
        public OrgValue()
        {
        }
        /// <summary>
        /// Create a new value
        /// </summary>
        /// <param name="sVal">The attribute value</param>
        public OrgValue(string sVal)
        {
            // Only the text is set here. ID and MapID keep NOT_EXIST, so such a value has no link
            // to a database row or a unit.
            Value = sVal;
        }

        /// <summary>
        /// Constructor to assign variables when data is provided as a datarow
        /// </summary>
        /// <param name="dr">Datarow of the value</param>
        public OrgValue(System.Data.DataRow dr)
        {
            if (dr == null)
                throw new System.ArgumentException("Row cannot be null", "dr");

            // The value's own key and its unit key are both required. The text itself may be
            // DBNull, in which case it stays empty.
            if (System.Convert.IsDBNull(dr["MP_BU_Map_Values_Idn"]))
                throw new System.ArgumentException("ID cannot be null", "dr");
            m_ID = System.Convert.ToInt32(dr["MP_BU_Map_Values_Idn"].ToString());

			if (System.Convert.IsDBNull(dr["MP_BU_Maps_Idn"]))
				throw new System.ArgumentException("Maps ID cannot be null", "dr");
			// MapID holds the MP_BU_Maps_Idn of the owning unit, the same column OrgUnit reads as
			// its ID.
			m_MapID = System.Convert.ToInt32(dr["MP_BU_Maps_Idn"].ToString());

			if (!System.Convert.IsDBNull(dr["Value"]))
				m_Value = dr["Value"].ToString();
        }
    }

    /// <summary>
    /// Class to hold OrgLevel table fields
    /// </summary>
    public class OrgLevel
    {
        #region Data
        string m_Name		= "";
        int m_ID			= SolneNix.QuabeRex.QuabeRex.NOT_EXIST;
		/// <summary>
		/// Type and level default to 1, not to the sentinel. A row whose type or level cannot be
		/// parsed therefore still reports 1.
		/// </summary>
		int m_OrgType		= 1;
		int m_iLevel		= 1;
        #endregion
        #region Properties
		/// <summary>
		/// Organizational Level
		/// </summary>
		public int Level
		{
			get { return m_iLevel; }
			set { m_iLevel = value; }
		}
		/// <summary>
		/// Organizational type, company, office, district, region etc.
		/// </summary>
        public int OrgType
        {
            get { return m_OrgType; }
            set { m_OrgType = value; }
        }
        /// <summary>
        /// Level name
        /// </summary>
        public string Name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }
        /// <summary>
        /// ID in database
        /// </summary>
        public int ID
        {
            get { return m_ID; }
            set { m_ID = value; }
        }					
		#endregion
		/// <summary>
		/// Constructor to assign variables when data is provided as a datarow
		/// </summary>
		/// <param name="dr">Datarow of the level</param>
		public OrgLevel(System.Data.DataRow dr)
		{
			if (dr == null)
				throw new System.ArgumentException("Row cannot be null", "dr");

			if (System.Convert.IsDBNull(dr["MP_BU_Levels_Idn"]))
				throw new System.ArgumentException("ID cannot be null", "dr");
			m_ID = System.Convert.ToInt32(dr["MP_BU_Levels_Idn"].ToString());

			// Any failure, including a missing column or DBNull, is swallowed and the default of 1
			// is kept. For example, a LevelA of "x" leaves Level at 1.
			try
			{
				this.OrgType = System.Convert.ToInt32(dr["MP_BU_OrgType_Idn"].ToString());
			}
			catch
			{
			}
			
			try
			{
				this.Level = System.Convert.ToInt32(dr["LevelA"].ToString());
			}
			catch
			{
			}

			// The name is optional and stays an empty string when the cell is DBNull.
			if (!System.Convert.IsDBNull(dr["LevelName"]))
				m_Name = dr["LevelName"].ToString();
		}
	}

	/// <summary>
	/// Holds one row of the unit type table, whose key is the same MP_BU_OrgType_Idn that OrgUnit
	/// and OrgLevel store as their OrgType.
	/// </summary>
	public class OrgType
	{
		string m_Name	= "";
		int m_ID		= SolneNix.QuabeRex.QuabeRex.NOT_EXIST;
		public OrgType()
		{
		}

		public OrgType(System.Data.DataRow dr)
		{
			if (dr == null)
				throw new System.ArgumentException("Row cannot be null", "dr");

			// The type key is required. TypeName is optional and stays an empty string when the
			// cell is DBNull.
			if (System.Convert.IsDBNull(dr["MP_BU_OrgType_Idn"]))
				throw new System.ArgumentException("ID cannot be null", "dr");
			m_ID = System.Convert.ToInt32(dr["MP_BU_OrgType_Idn"].ToString());
			
			if (!System.Convert.IsDBNull(dr["TypeName"]))
				m_Name = dr["TypeName"].ToString();
		}

		/// <summary>
		/// Type name
		/// </summary>
		public string Name
		{
			get { return m_Name; }
			set { m_Name = value; }
		}
		/// <summary>
		/// ID in database
		/// </summary>
		public int ID
		{
			get { return m_ID; }
			set { m_ID = value; }
		}

	}
}
