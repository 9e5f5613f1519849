using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;

namespace DorteRen.Database
{
	/// <summary>
	/// Class is used to insert a collection of IDNs into the database
	/// </summary>
	public class BulkInsertToDb
	{
		// Stores the whole collection internally
		private List<IdnRecord> internalStore;
		private DataTable dataTable = new DataTable();
		private SqlConnection connection;
		private string tableName;
		private string columnName;
		private int recordCount;
		private int commitBatchSize;
		
		// Private constructor ensures users use the public "Load" function.
		private BulkInsertToDb(SqlConnection connection, string tableName, string columnName, int commitBatchSize)
		{
			internalStore = new List<IdnRecord>();
			this.connection = connection;
			this.tableName = tableName;
			this.columnName = columnName;
			this.commitBatchSize = commitBatchSize;
			
			// Initializes the DataTable.
			dataTable = new DataTable(tableName);
			recordCount = 0;
			InitializeColumns();
		}

		// Initialize the columns.
		private void InitializeColumns()
		{
			dataTable.Columns.Add(columnName, typeof(Int32));
		}

		/// <summary>
		/// Loads an array of IDNs into the database
		/// </summary>
		/// <param name="idns">Collection of IDNs to be entered</param>
		/// <param name="connection">SqlConnection object</param>
		/// <param name="tableName">Table name to insert into</param>
		/// <param name="columnName">Column name to insert into</param>
		/// <param name="batchSize">Number of records to batch commit</param>
		/// <returns></returns>
		public static BulkInsertToDb Load(Int32[] idns, SqlConnection connection, string tableName, string columnName, int batchSize)
		{
			BulkInsertToDb bulkInsert = new BulkInsertToDb(connection, tableName, columnName, batchSize);

			foreach (Int32 id in idns)
			{
				IdnRecord newRecord = new IdnRecord(id);
				bulkInsert.internalStore.Add(newRecord);
			}

			return bulkInsert;
		}

		/// <summary>
		/// Flushs the values in the DataTable to the database.
		/// </summary>
		public void Flush()
		{
			foreach (IdnRecord record in internalStore)
			{
				PopulateDataTable(record);
				if (recordCount >= commitBatchSize)
					WriteToDatabase();
			}
			if (recordCount > 0)
				WriteToDatabase();
		}

		private void PopulateDataTable(IdnRecord record)
		{
			DataRow dataRow = dataTable.NewRow();
			dataRow[0] = record.Idn;
			dataTable.Rows.Add(dataRow);
			recordCount++;
		}

		private void WriteToDatabase()
		{
			SqlBulkCopy bulkCopy = new SqlBulkCopy(connection, SqlBulkCopyOptions.TableLock | 
			   SqlBulkCopyOptions.FireTriggers | SqlBulkCopyOptions.UseInternalTransaction, null);
			bulkCopy.DestinationTableName = tableName;
			bulkCopy.ColumnMappings.Add(columnName, columnName);
			try
			{
				connection.Open();
				bulkCopy.WriteToServer(dataTable);
			}
			finally
			{
				bulkCopy.Close();
				connection.Close();
			}
			// reset
			dataTable.Clear();
			recordCount = 0;
		}
	}

	// Small container class to hold IDNs.
	class IdnRecord
	{
		public int Idn;
		public IdnRecord(int Idn)
		{
			this.Idn = Idn;
		}
	}
}
