using System;
using System.Data;
using System.IO;

using CyviVia.ManagementSuite.Database;
using SolneNix.QuabeRex;
using DorteRen.Utility;
using SolneNix.Utility;

using DorteRen.SoftwareStore;


namespace DorteRen.Database
{
	/// <summary>
	/// Summary description for SSDatabase.
	/// </summary>
	/// 
	
	public class SSDatabase: ScheduleDatabase
	{
		
		//! Constructor - Instantiates an object using the passed database connection string.
		public SSDatabase(string sConString): base(sConString)
		{
			Connect();
		}


		/*Methods are written for version 5.0 schema
		 * the upgrade to the new db schema should not open new methods rather than acccommodate the changes
		 */
		//! Connects to the database
		public override bool Connect()
		{
			base.Connect();
			return true;
		}

		//! Performs basic sanity checks on the connected database.
		private bool ValidateDB()
		{
			string sql = "SELECT MP_SCRIPTNAME_Idn, ScriptName FROM MP_SCRIPTNAME WHERE MP_SCRIPTNAME_Idn = 0";
			if (!Execute_Statement(sql))
				return false;
			sql = "SELECT Product_Idn, MP_SCRIPTNAME_Idn, Product_Idn FROM MP_SCRIPT_PRODUCT WHERE MP_SCRIPTNAME_Idn = 0";
			if (!Execute_Statement(sql))
				return false;

			return true;
		}

		//! Performs a script update adding existing scripts names to the MP_SCRIPTNAME table.
		public void UpdateScripts()
		{
			try
			{
				string sPath = Paths.Core() + "SCRIPTS";
				string[] sAll = Directory.GetFiles(sPath, "*.ini");
				for (int i = 0; i < sAll.Length; i++)
				{
					AddScript(Path.GetFileName(sAll[i]));
				}
			}
			catch{}

			// add task and distribution scripts
			try
			{
				string[] all = GetAllDistributionNamesNotSS();
				if (all != null)
				{
					for (int i = 0; i < all.Length; i++)
					{
						AddScript(all[i], PACKAGE_TYPE.DISTRIBUTION);
					}
				}
			}
			catch{}

		}

		//! Inserts a new product script into MP_SCRIPTNAME.
		/* @return Returns true if the insert was successful, false otherwise.
		 * @param sName The name of the script to be added. The script name should be the exact name
		 * of the package's ini file.
		 */
		public bool AddScript(string sName)
		{
			return AddScript(sName, PACKAGE_TYPE.SW_INSTALL);
		}

		//! Inserts a new script (task or distribution) into MP_SCRIPTNAME.
		/*! @return Returns true if the insert was successful, false otherwise.
		 * @param sName The name of the script to be added.
		 * @param iType Integer representation of the script's type.
		 */
		public bool AddScript(string sName, PACKAGE_TYPE iType)
		{
			if (Get_Single_Value_Param("SELECT MP_SCRIPTNAME_Idn FROM MP_SCRIPTNAME WHERE ScriptName = ? AND PackageType = " + ((int)iType).ToString(), "ScriptName", sName).Length > 0)
				return true;

			return Insert_Value_Param("INSERT INTO MP_SCRIPTNAME(ScriptName, PackageType) VALUES(?, " + ((int)iType).ToString() + ")", "ScriptName", sName);
		}

		//! Retrieves an array of products that a script has been associated with.
		/*
		 * @return If successful an array of SSProduct objects. Returns null on error.
		 * @param sName The name of the script to query.
		 */
		public SSProduct[] GetProductsForScript(string sName)
		{
			return GetProductsForScript(sName, PACKAGE_TYPE.SW_INSTALL);
		}

		//! Version 7 compatible method
		public SSProduct[] GetProductsForScript(string sName, PACKAGE_TYPE iType)
		{
			string sql = "";

			//The product definition now resides in customer groups
			if ((int)Version < 7)
				sql = "SELECT a.Product_Idn, a.Title AS ProductName, b.Title FROM Product a, ProductGroup b, MP_SCRIPT_PRODUCT c, MP_SCRIPTNAME d " +
					 " WHERE a.Product_Idn = c.Product_Idn AND a.ProductGroup_Idn = b.ProductGroup_Idn AND c.MP_SCRIPTNAME_Idn = d.MP_SCRIPTNAME_Idn AND d.ScriptName = ? " +
					 " AND d.PackageType = " + ((int)iType).ToString();
			else
				sql = "SELECT a.Product_Idn, a.Title AS ProductName, e.Name as Title, e.CustomGroup_Idn, f.CustomGroupProduct_Idn FROM Product a, " +
					 "MP_SCRIPT_PRODUCT c, MP_SCRIPTNAME d, CustomGroup e, CustomGroupProduct f " +
					 " WHERE c.MP_SCRIPTNAME_Idn = d.MP_SCRIPTNAME_Idn AND d.ScriptName = ? AND a.Product_Idn = f.Member_Idn AND f.CustomGroupProduct_Idn = c.Product_Idn " +
					 " AND e.CustomGroup_Idn = f.CustomGroup_Idn " +
					 " AND d.PackageType = " + ((int)iType).ToString();

			DataTable dt = Get_TableValues_Param(sql, "ScriptName", sName);

			return BuildProductsFromTable(dt);
			
		}

		//! Gets an array of products by name not in customer groups.
		public SSProduct[] GetAllProductDefinitions()
		{
			string sql = "";
			
			sql = "SELECT a.Product_Idn, a.Title as ProductName FROM Product a ORDER BY ProductName";

			DataTable dt = Get_TableValues(sql);

			if (dt == null)
				return null;
			if (dt.Rows.Count == 0)
				return null;

			SSProduct [] prts = new SSProduct[dt.Rows.Count];
			for (int i = 0; i < dt.Rows.Count; i++)
			{
				prts[i] = new SSProduct("", dt.Rows[i]["ProductName"].ToString(), Convert.ToInt32(dt.Rows[i]["Product_Idn"].ToString()));
			}
			
			return prts;	
		}

		//! Gets an array of products by title.
		/*
		 * @return If successful an array of SSProduct objects. Null on an error.
		 */
		public SSProduct[] GetAllProducts()
		{
			return GetAllProducts(false);
		}

		//! Gets array of products by title and optionally sorts by title.
		/*
		 * @return If successful an array of SSProduct objects, null otherwise.
		 * @param sort Whether or not to sort the returned results by product title.
		 */
		public SSProduct[] GetAllProducts(bool sort)
		{
			string sql = "";
			if ((int)Version < 7)
				sql = "SELECT a.Product_Idn, a.Title as ProductName, b.Title FROM Product a, ProductGroup b " +
					 " WHERE a.ProductGroup_Idn = b.ProductGroup_Idn";
			else
				sql = "SELECT A.CustomGroup_Idn, C.CustomGroupProduct_Idn AS Product_Idn, A.Name AS Title, B.Title AS ProductName " +
					 "FROM CustomGroup A, Product B, CustomGroupProduct C, CustomGroupTypeEnum D " +
					 " WHERE B.Product_Idn = C.Member_Idn AND A.Type = D.Type AND D.Name = 'Product Group' AND C.CustomGroup_Idn = A.CustomGroup_Idn ";

			if (sort)
				sql += " ORDER BY ProductName";

			DataTable dt = Get_TableValues(sql);

			return BuildProductsFromTable(dt);
			
		}


		//!returns an array of SSProducts from a dataTable
		private SSProduct[] BuildProductsFromTable(DataTable dt)
		{
			if (dt == null)
				return null;
			if (dt.Rows.Count == 0)
				return null;

			SSProduct [] prts = new SSProduct[dt.Rows.Count];
			for (int i = 0; i < dt.Rows.Count; i++)
			{
				try
				{
					if ((int)Version < 7)
						prts[i] = new SSProduct(dt.Rows[i]["Title"].ToString(), dt.Rows[i]["ProductName"].ToString(), Convert.ToInt32(dt.Rows[i]["Product_Idn"].ToString()));
					else
						prts[i] = new SSProduct(dt.Rows[i]["Title"].ToString(), dt.Rows[i]["ProductName"].ToString(), Convert.ToInt32(dt.Rows[i]["Product_Idn"].ToString()), Convert.ToInt32(dt.Rows[i]["CustomGroup_Idn"].ToString()));
				}
				catch
				{
					prts[i] = new SSProduct("", dt.Rows[i]["ProductName"].ToString(), Convert.ToInt32(dt.Rows[i]["Product_Idn"].ToString()));
				}

				if ((int)Version >= 7)
				{
					try
					{
						prts[i].CustomGroupProductId = Convert.ToInt32(dt.Rows[i]["CustomGroupProduct_Idn"].ToString());
					}
					catch{}
				}
			}

			return prts;
		}


		//! Associates a product with a script.
		/*!
* @return Method returns true if the association was succesful otherwise the method returns false.
* @param prod The product to be associated with the script.
* @param sScriptName The script to be associated with the product.
*/
		public bool AddProductToScript(SSProduct prod, String sScriptName)
		{
			return AddProductToScript(prod, sScriptName, PACKAGE_TYPE.SW_INSTALL);
		}

		//! Version 7 compatible method.
		public bool AddProductToScript(SSProduct prod, String sScriptName, PACKAGE_TYPE iType)
		{
			string sScriptIdn = Get_Single_Value_Param("SELECT MP_SCRIPTNAME_Idn FROM MP_SCRIPTNAME WHERE ScriptName = ? AND PackageType = " + ((int)iType).ToString(), "ScriptName", sScriptName);
			//make sure script exists
			if (sScriptIdn.Length == 0)
				UpdateScripts();

			try
			{
				int iScriptIdn = Convert.ToInt32(Get_Single_Value_Param("SELECT MP_SCRIPTNAME_Idn FROM MP_SCRIPTNAME WHERE ScriptName = ? AND PackageType = " + ((int)iType).ToString(), "ScriptName", sScriptName));

				string sql = "INSERT INTO MP_SCRIPT_PRODUCT(Product_Idn, MP_SCRIPTNAME_Idn) VALUES(" + prod.ID.ToString() + "," + iScriptIdn.ToString() + ")";
				return Execute_Statement(sql);
			}
			catch
			{
				return false;
			}
		}

		//! Deletes a product association from a script.
		public bool DeleteProductScript(SSProduct prod, String sScriptName)
		{
			return DeleteProductScript(prod, sScriptName, PACKAGE_TYPE.SW_INSTALL);
		}

		//! Version 7 compatible method.
		public bool DeleteProductScript(SSProduct prod, String sScriptName, PACKAGE_TYPE iType)
		{
			string sql = "DELETE FROM MP_SCRIPT_PRODUCT WHERE Product_Idn = ";
			if (prod.CustomGroupProductId > -1)
				sql += prod.CustomGroupProductId.ToString();
			else
				sql += prod.ID.ToString();

			sql += " AND MP_SCRIPTNAME_Idn = (SELECT MP_SCRIPTNAME_Idn FROM MP_SCRIPTNAME WHERE ScriptName = ?  AND PackageType = " + ((int)iType).ToString() + ")";
			return Execute_Param(sql, "ScriptName", sScriptName);
		}

		//! Checks to see if a script is assigned to a product.
		/*! Method checks to see if the passed script is assigned to the passed product.
* @return Returns true if the script is assigned to the product, false otherwise.
* @param prod The SSProduct object to be checked.
* @param sScriptName The script name to be checked.
*/
		public bool IsScriptAssignedToProduct(SSProduct prod, String sScriptName)
		{
			return IsScriptAssignedToProduct(prod, sScriptName, PACKAGE_TYPE.SW_INSTALL);
		}

		//! Version 7 compatible method.
		public bool IsScriptAssignedToProduct(SSProduct prod, String sScriptName, PACKAGE_TYPE iType)
		{
			string sql = "SELECT * FROM MP_SCRIPT_PRODUCT WHERE PRODUCT_IDN = " + prod.ID.ToString() + 
					" AND  MP_SCRIPTNAME_Idn = (SELECT MP_SCRIPTNAME_Idn FROM MP_SCRIPTNAME WHERE ScriptName = ?  AND PackageType = " + ((int)iType).ToString() + ")";

			DataTable dt = Get_TableValues_Param(sql, "ScriptName", sScriptName);
			if (dt == null)
				return false;
			if (dt.Rows.Count == 0)
				return false;

			return true;
		}

		//! Gets the ID for a script name.
		/*! Method finds and returns the ID for the passed script name.
* @return Returns script ID if found, -1 otherwise.
* @param sScriptName The script to get the ID for.
*/
		public int GetScriptID(String sScriptName)
		{
			return GetScriptID(sScriptName, PACKAGE_TYPE.SW_INSTALL);
		}

		//! Version 7 compatible method.
		public int GetScriptID(String sScriptName, PACKAGE_TYPE iType)
		{
			string sql = "SELECT MP_SCRIPTNAME_Idn FROM MP_SCRIPTNAME WHERE ScriptName = ?  AND PackageType = " + ((int)iType).ToString();
			string s = Get_Single_Value_Param(sql, "ScriptName", sScriptName);
			try
			{
				return Convert.ToInt32(s);
			}
			catch
			{
				return QuabeRex.NOT_EXIST;
			}
		}

		//! Gets the scripts execution log entry ID.
		/*! Method retrieves the IDN of the execution log entry.
* @return Returns the IDN of the execution log entry, -1 otherwise.
* @param iScript The script IDN for the log entry.
* @param dStart The start date part of the log entry.
* @param dEnd The end date part of the log entry.
*/
		public int GetScriptExecId(int iScript, DateTime dStart, DateTime dEnd)
		{
			string sql = "SELECT ExecScript_Idn FROM MP_SCRIPT_EXEC WHERE MP_SCRIPTNAME_Idn = " + iScript.ToString() + " AND StartDate = ? AND EndDate = ?";
			string[] sNames = {"StartDate", "EndDate"};
			string[] sValues = {dStart.ToShortDateString() + " " + dStart.ToLongTimeString(), dEnd.ToShortDateString() + " " + dEnd.ToLongTimeString()};
			string s = Get_Single_Value_Param(sql, sNames, sValues);
			try
			{
				return Convert.ToInt32(s);
			}
			catch
			{
				return QuabeRex.NOT_EXIST;
			}
		}

		//! Inserts a script execution log entry into the MP_SCRIPT_EXEC table.
		/*!
* Method inserts a script execution log entry into the MP_SCRIPT_EXEC table.
* @return Returns true if the insert is successful and false otherwise.
* @param iScript The IDN of the script for this entry.
* @param dStart The start time for this log.
* @param dEnd The end time for this log.
* @param sStatus The status of the log entry consisting of n/m where n = the number completed and
* m = the number in the script.
* @param iDone The number of machines for which the script executed successfully.
* @param iFailed The number of machines for which the script failed.
* @param iUnknown The number of machines to which we didn't know the status.
*/
		public bool AddScriptExec(int iScript, DateTime dStart, 
										DateTime dEnd, string sStatus, int iDone, int iFailed, int iUnknown)
		{
			string sql = "INSERT INTO MP_SCRIPT_EXEC(MP_SCRIPTNAME_Idn, StartDate, EndDate, Done, Failed, Unknown, Status) VALUES(" + iScript.ToString() + ",?, ?, " + 
					iDone.ToString() + ", " + iFailed.ToString() + ", " + iUnknown.ToString() + ", ?)";
			string[] sNames = {"StartDate", "EndDate", "Status"};
			string[] sValues = {dStart.ToShortDateString() + " " + dStart.ToLongTimeString(), dEnd.ToShortDateString() + " " + dEnd.ToLongTimeString(), sStatus};
			return Insert_Value_Param(sql, sNames, sValues);
		}

		//! Deletes the machine log entries of a script execution.
		/*!
* @param iExecId The IDN of the parent script log.
*/
		public void DeleteMachineExecId(int iExecId)
		{
			String sql = "DELETE FROM MP_EXEC_MACHINE WHERE ExecScript_Idn = " + iExecId.ToString();
			Execute_Statement(sql);
		}

		//! Inserts a machine output log into the MP_EXEC_MACHINE table.
		/*!
* @return The method returns true if the insert is successful and false otherwise.
* @param iExecId The IDN of the parent script log.
* @param sDeviceName The name of the device.
* @param dStart The start time for the log.
* @param dEnd The end time for the log.
* @param sCBAStatus The CBA output for the script.
* @param sExit The possible error code for the execution.
* @param iDuration The duration of the script execution.
* @param sCommand The command syntax for the machine log.
*/
		public bool InsertMachineExecId(int iExecId, string sDeviceName, DateTime dStart, DateTime dEnd, string sCBAStatus,
										string sExit, int iDuration, string sCommand)
		{
			string sql = "SELECT DeviceId FROM Computer WHERE DeviceName = ?";
			string name = "DeviceName";
			string value = sDeviceName;

			string sDeviceIdn = Get_Single_Value_Param(sql, name, value);

			sql = "INSERT INTO MP_EXEC_MACHINE(ExecScript_Idn, DeviceName, DeviceID, StartDate, EndDate, CBAStatus, ExitCode, Duration, CommandText) VALUES(" + iExecId.ToString() + ", ?, ?, ?, ?, ?, ";
			try
			{
				sql += Convert.ToInt32(sExit).ToString();
			}
			catch
			{
				sql += "null";
			}
			sql += "," + iDuration.ToString() + ", ?)";
			
			string[] names = {"DeviceName", "DeviceID", "StartDate", "EndDate", "CBAStatus", "CommandText"};
			string[] values = {sDeviceName, sDeviceIdn, dStart.ToShortDateString() + " " + dStart.ToLongTimeString(), dEnd.ToShortDateString() + " " + dEnd.ToLongTimeString(), 
				sCBAStatus, sCommand};
			return Insert_Value_Param(sql, names, values);
		}

		//! Cleans up orphaned applications and finished software store tasks.
		/*!
* @return Method returns true if the delete is successful and false otherwise.
* @param MoveFailedTasks Whether tasks that are not done are removed as well.
*/
		public bool CleanupSSTasks(bool MoveFailedTasks)
		{
			bool status = true;

			// cleanup orphaned back links
			string sql = "DELETE FROM MP_Application WHERE FK_Parent_GUID NOT IN (SELECT GUID FROM MP_Application) AND FK_Parent_GUID <> '{ROOT}'";
			Execute_Statement(sql);
			

			sql = "SELECT * FROM LD_TASK WHERE TASK_NAME LIKE '-ZZ-%'";
			DataTable dt = Get_TableValues(sql);
			if (dt != null)
			{
				foreach (DataRow dr in dt.Rows)
				{
					int iStatus = int.Parse(dr["TASK_STATUS"].ToString());
					int idn = int.Parse(dr["LD_TASK_IDN"].ToString());
					
					UpdateTaskExecutionLog(int.Parse(dr["LD_TASK_IDN"].ToString()), int.Parse(dr["TASK_STATUS"].ToString()));

					if (iStatus != (int)TASK_STATUS.IN_PROGRESS && iStatus != (int)TASK_STATUS.PARTIALDONE
						&& iStatus != (int)TASK_STATUS.SCHEDULED)
						if (MoveFailedTasks || iStatus == (int) TASK_STATUS.DONE)
						{
							status = DeleteTask(idn) && status;
						}
				}//foreach
			}//if dt != null

			return status;
		}

		//!updates the MP_Sched_Log with the machine status and return code associated with the task
		//Also updated MP_Sched_Log with the final status
		public void UpdateTaskExecutionLog(int TaskID, int Status)
		{
			string sql = "SELECT MAC_STATUS, MAC_RETCODE FROM LD_TASK_MACHINE WHERE LD_TASK_IDN= ?";
			string[] pn = {"TaskID"};
			string[] pv = {TaskID.ToString()};
			DataTable dt = Get_TableValues_Param(sql, pn, pv);
			if (dt != null && dt.Rows.Count > 0)
			{
				int iMacStatus = int.Parse(dt.Rows[0]["MAC_STATUS"].ToString());
				int iMacRetCode = int.Parse(dt.Rows[0]["MAC_RETCODE"].ToString());
				sql = "UPDATE MP_Sched_Log SET MAC_STATUS=" + iMacStatus.ToString()
								+",MAC_RETCODE=" + iMacRetCode.ToString();
				sql += " WHERE Task_Idn=" + TaskID.ToString();
				Execute_Statement(sql);
			}
			sql = "UPDATE MP_Sched_Log SET LastStatus=" + Status.ToString();
			sql += " WHERE Task_Idn=" + TaskID.ToString();
			Execute_Statement(sql);
		}
	
		/// <summary>
		/// Get names of all scripts
		/// </summary>
		/// <returns>script name array.</returns>
		public string[] GetAllScripts(PACKAGE_TYPE iType)
		{
			string sql = "SELECT DISTINCT ScriptName FROM MP_SCRIPTNAME WHERE PackageType = " + ((int)iType).ToString();
			return Get_MultipleValues(sql);
		}

	}
}
