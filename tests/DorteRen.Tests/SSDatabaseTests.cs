/*
 * Checks the script and product calls of SSDatabase end to end. The test adds a script and ties a
 * product to it, given by title, name and number. It then sees the tie and removes it again.
 * GetScriptID answers QuabeRex.NOT_EXIST for a missing script, and the script row is deleted
 * before and after so a rerun finds no leftover.
 */
using DorteRen.Database;
using DorteRen.SoftwareStore;
using SolneNix.QuabeRex;
using Xunit;

namespace DorteRen.Tests
{
	/// <summary>Software store scripts: add a script, assign a product, check and remove the assignment.</summary>
	[Collection("db")]
	public class SSDatabaseTests
	{
		[Fact]
		public void AssignsProductToScriptAndRemovesIt()
		{
			SSDatabase db = new SSDatabase(LDMS.ConnectionString);
			Assert.True(db.IsConnected(), db.LastError);
			db.Execute_Statement("DELETE FROM MP_SCRIPTNAME WHERE ScriptName = 'DBTest Script'");
			// Confirms that the setup delete worked before the script is added.
			Assert.Equal(QuabeRex.NOT_EXIST, db.GetScriptID("DBTest Script"));

			Assert.True(db.AddScript("DBTest Script"), db.LastError);
			int id = db.GetScriptID("DBTest Script");
			Assert.NotEqual(QuabeRex.NOT_EXIST, id);
			SSProduct prod = new SSProduct("DBTest Title", "DBTest Product", 987654);
			// The product is matched by the script name, not the id read above.
			Assert.True(db.AddProductToScript(prod, "DBTest Script"), db.LastError);
			Assert.True(db.IsScriptAssignedToProduct(prod, "DBTest Script"));
			Assert.True(db.DeleteProductScript(prod, "DBTest Script"), db.LastError);
			Assert.False(db.IsScriptAssignedToProduct(prod, "DBTest Script"));
			db.Execute_Statement("DELETE FROM MP_SCRIPTNAME WHERE ScriptName = 'DBTest Script'");
		}
	}
}
