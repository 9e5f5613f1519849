/*
 * Opens ODatabase as an OLE DB database on the LDMS connection string. It writes an
 * MP_Configuration row with bound parameters, reads it back by parameter, and removes it.
 * ExpandMacros is checked as a static function of its first flag and the SQL text.
 */
using System.Configuration;
using DorteRen.Database.Common;
using Xunit;

namespace DorteRen.Tests
{
	/// <summary>The multi-provider database over OLE DB: parameterised write and read; macro expansion per provider.</summary>
	[Collection("db")]
	public class ODatabaseTests
	{
		[Fact]
		public void WritesAndReadsThroughOleDbProvider()
		{
			ODatabase db = new ODatabase(ConfigurationManager.ConnectionStrings["LDMS"].ConnectionString, DATABASETYPE.OLEDB);
			Assert.True(db.Connect(), db.LastError);
			db.Execute_Statement("DELETE FROM MP_Configuration WHERE Name = 'DBTest.ODatabase'");
			Assert.True(db.Execute_Statement_Params("INSERT INTO MP_Configuration (Name, Value) VALUES (?, ?)",
				new[] { "Name", "Value" }, new[] { "DBTest.ODatabase", "v1" }), db.LastError);
			// The value is compared after TrimEnd so trailing padding from the column is ignored.
			Assert.Equal("v1", db.Get_SingleValue_Param("SELECT Value FROM MP_Configuration WHERE Name = ?", "Name", "DBTest.ODatabase").TrimEnd());
			db.Execute_Statement("DELETE FROM MP_Configuration WHERE Name = 'DBTest.ODatabase'");
			db.Close();

			// With false, #NOLOCK# becomes (nolock) and a bare ? becomes a numbered parameter,
			// here @1, while the quoted '?' stays as it is.
			Assert.Equal("SELECT * FROM T (nolock) WHERE a = @1 AND b = '?'",
				ODatabase.ExpandMacros(false, "SELECT * FROM T #NOLOCK# WHERE a = ? AND b = '?'"));
			// With true, #NOLOCK# expands to nothing, leaving two spaces, and ? is kept.
			Assert.Equal("SELECT * FROM T  WHERE a = ?", ODatabase.ExpandMacros(true, "SELECT * FROM T #NOLOCK# WHERE a = ?"));
		}
	}
}
