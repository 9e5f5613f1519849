using System;
using System.Collections;

namespace DorteRen.Database
{
	// holds a table/column reference
	//! Reference class to hold a shortened DB table/column reference.
	/*!
* Gets and sets the table and column names in the form TableName.ColumnName
* in the contructed instance.
*/
	public class TableCol
	{
		private string m_sTable = "";
		private string m_sCol = "";

		
		//! Constructor - Instantiate the class.
		public TableCol(string Tab, string Col)
		{
			m_sTable = Tab;
			m_sCol = Col;
		}

		//! Gets the table part of the table.column combination.
		public string Table
		{
			get {return m_sTable;}
		}

		//! Gets the column portion of the table.column combination.
		public string Column
		{
			get {return m_sCol;}
		}

	}

	// builds a hierarchy of tables
	//! Used in the development of the Report objects.
	public class TableOrder
	{
		private SingleDatabase m_DB = null;
		private ArrayList m_Tables = new ArrayList();

		//! Empty contructor
		public TableOrder() {}

		//! Database object accessor.
		public SingleDatabase Database
		{
			get {return m_DB;}
			set {m_DB = value;}
		}

		//! Gets the collected table/column references.
		public ArrayList Tables
		{
			get {return m_Tables;}
		}

		//! Constructs an instance using the passed database object.
		public TableOrder(SingleDatabase db)
		{
			m_DB = db;
			BuildTables();
		}

		//! Private method used internally to build the table structure.
		private void BuildTables()
		{
			string sStartTable = "Computer";
			AddTables(sStartTable);
		}
		
		//! Private method called from inside the object to add records to Tables attribute.
		private void AddTables(string sParent)
		{
			string sSql = "SELECT DISTINCT TABLENAME FROM METAOBJATTRRELATIONS WHERE PARENTTABLE = '";
            m_Tables.Add(new TableCol(sParent, "Computer_Idn"));

			// metaobjs don't indicate all the device relationships
			if (String.Compare(sParent, "COMPUTER", true) == 0)
			{
				m_Tables.Add(new TableCol("PWM_State_Consumption", "Computer_Idn"));
				m_Tables.Add(new TableCol("ProductComputer", "Computer_Idn"));
				m_Tables.Add(new TableCol("LD_TASK_MACHINE", "COMPUTER_IDN"));
				m_Tables.Add(new TableCol("DistributionTaskLog", "Computer_Idn"));
				m_Tables.Add(new TableCol("APM_POL_TG_MACHS", "OBJECT_ROOT_IDN"));
				m_Tables.Add(new TableCol("DeviceMonitorComputer", "Computer_Idn"));
				m_Tables.Add(new TableCol("FileInfoInstance", "Computer_Idn"));
				m_Tables.Add(new TableCol("CustomGroupComputer", "Member_Idn"));
				m_Tables.Add(new TableCol("ScopeComputer", "Computer_Idn"));
				m_Tables.Add(new TableCol("History", "Computer_Idn"));
				m_Tables.Add(new TableCol("PxeHoldingQueue", "Computer_Idn"));
				m_Tables.Add(new TableCol("CVDetected", "Computer_Idn"));
				m_Tables.Add(new TableCol("CVResults", "Computer_Idn"));
				m_Tables.Add(new TableCol("PWM_WEEKLY_HISTORY", "Computer_Idn"));
                m_Tables.Add(new TableCol("PWM_WEEKLY_USAGE", "Computer_Idn"));
                m_Tables.Add(new TableCol("PWM_CLIENT_INFO", "Computer_Idn"));
                m_Tables.Add(new TableCol("PWM_HISTORICAL_DATA", "Computer_Idn"));
			}

			string[] sChild = m_DB.Get_MultipleValues(sSql + sParent + "'");
			if (sChild != null)
			{
				for (int i = 0; i < sChild.Length; i++)
				{
					AddTables(sChild[i]);
				}
			}
		}
	}
}
