/*
 * Exercises the QuabeRex database wrapper against a live database. One test writes and reads
 * DBTEST rows of MP_Configuration through plain and parameterised statements and two transactions.
 * The other removes and restores the system-0 METASYSTEMS row to check how the detected version
 * follows it. Each test connects through Open, and failed asserts show the wrapper's LastError.
 */
using System.Data;
using DorteRen.Database;
using SolneNix.QuabeRex;
using Xunit;

namespace DorteRen.Tests
{
	/// <summary>Connect, run SQL with parameters and transactions, detect type and version.</summary>
	[Collection("db")]
	public class QuabeRexTests
	{
		/// <summary>
		/// Asserts that Connect returned true, with LastError as the message so a failed connection
		/// shows its reason.
		/// </summary>
		private static QuabeRex Open()
		{
			QuabeRex q = new QuabeRex(LDMS.ConnectionString);
			Assert.True(q.Connect(), q.LastError);
			return q;
		}

		[Fact]
		public void RunsParameterisedSqlAndTransactions()
		{
			QuabeRex q = Open();
			// Clears rows left by an earlier failed run, so the single-row reads and the exact
			// two-name list later on hold.
			q.Execute_Statement("DELETE FROM MP_Configuration WHERE Name LIKE 'DBTEST%'");
			Assert.True(q.Execute_Param("INSERT INTO MP_Configuration (Name, Value) VALUES (?, ?)", new[] { "Name", "Value" }, new[] { "DBTEST1", "one" }), q.LastError);
			Assert.Equal("one", q.Get_Single_Value_Param("SELECT Value FROM MP_Configuration WHERE Name = ?", "Name", "DBTEST1"));
			DataTable dt = q.Get_TableValues_Param("SELECT Name, Value FROM MP_Configuration WHERE Name = ?", new[] { "Name" }, new object[] { "DBTEST1" });
			Assert.Equal("one", dt.Rows[0]["Value"]);

			// DBTEST2 must vanish with the rollback, which is why the final list expects only
			// DBTEST1 and DBTEST3.
			Assert.True(q.BeginTransaction(IsolationLevel.ReadCommitted), q.LastError);
			q.Execute_Statement("INSERT INTO MP_Configuration (Name, Value) VALUES ('DBTEST2', 'rolled back')");
			Assert.True(q.RollBackTransaction(), q.LastError);
			Assert.True(q.BeginTransaction(IsolationLevel.ReadCommitted), q.LastError);
			q.Execute_Statement("INSERT INTO MP_Configuration (Name, Value) VALUES ('DBTEST3', 'kept')");
			Assert.Equal("kept", q.Get_SingleValue("SELECT Value FROM MP_Configuration WHERE Name = 'DBTEST3'"));
			Assert.True(q.CommitTransaction(), q.LastError);
			Assert.Equal(new[] { "DBTEST1", "DBTEST3" }, q.Get_MultipleValues("SELECT Name FROM MP_Configuration WHERE Name LIKE 'DBTEST%' ORDER BY Name"));

			// A failing statement returns false instead of throwing, and leaves a non-empty
			// LastError.
			Assert.False(q.Execute_Statement("SELECT * FROM NoSuchTable"));
			Assert.NotEqual("", q.LastError);
			q.Execute_Statement("DELETE FROM MP_Configuration WHERE Name LIKE 'DBTEST%'");
		}

		[Fact]
		public void DetectsTypeAndVersion()
		{
			QuabeRex q = Open();
			// Kept so the finally block can put the row back; it stays null when there was no row.
			string sOld = q.Get_SingleValue("SELECT MDVERSION FROM METASYSTEMS WHERE SYSTEM_IDN = 0");
			q.Execute_Statement("DELETE FROM METASYSTEMS WHERE SYSTEM_IDN = 0");
			// A new connection is opened after the delete, so its detection sees the table without
			// the row.
			QuabeRex q0 = Open();
			Assert.Equal(QuabeRex.DB_TYPE.SINGLE, q0.Type);
			Assert.Equal(QuabeRex.DB_VERSION.VER_952, q0.Version); // no MDVERSION: told by the tables present (SLM_LicenseUpgradeREF)

			Assert.True(q.Execute_Statement("INSERT INTO METASYSTEMS (METASYSTEMS_IDN, SYSTEM_IDN, MDVERSION) VALUES (0, 0, '9.60.1')"), q.LastError);
			try
			{
				Assert.Equal(QuabeRex.DB_VERSION.VER_961, Open().Version);
			}
			finally
			{
				q.Execute_Statement("DELETE FROM METASYSTEMS WHERE SYSTEM_IDN = 0");
				// Restores the row only when one existed before the test.
				if (sOld != null)
					q.Execute_Param("INSERT INTO METASYSTEMS (METASYSTEMS_IDN, SYSTEM_IDN, MDVERSION) VALUES (0, 0, ?)", new[] { "MDVERSION" }, new[] { sOld });
			}
		}
	}
}
