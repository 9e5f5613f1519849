/*
 * Exercises BUDatabase in MP_BU_Maps. A top-level unit (parent 0) and a child under it are added;
 * the child is listed, renamed and deleted. Afterwards GetChildBUs returns null rather than an
 * empty array. Leftover DBTest units are cleared first and the top unit is deleted last.
 */
using System.Linq;
using DorteRen.Database;
using SolneNix.QuabeRex;
using Xunit;

namespace DorteRen.Tests
{
	/// <summary>Business units under an org type: add, list, rename, delete.</summary>
	[Collection("db")]
	public class BusinessUnitTests
	{
		[Fact]
		public void AddsListsRenamesAndDeletesBusinessUnits()
		{
			BUDatabase db = new BUDatabase(LDMS.ConnectionString);
			Assert.True(db.IsConnected(), db.LastError);
			db.Execute_Statement("DELETE FROM MP_BU_Maps WHERE BUName LIKE 'DBTest%'");

			int top = db.AddBU("DBTest Sales", 0, 1, false);
			Assert.NotEqual(QuabeRex.NOT_EXIST, top);
			int child = db.AddBU("DBTest East", top, 1, false);
			// Names are compared after Trim, so padding from the name column does not affect the
			// match.
			Assert.Equal(new[] { "DBTest East" }, db.GetChildBUs(top).Select(u => u.Name.Trim()).ToArray());

			Assert.True(db.RenameBU(child, "DBTest West"), db.LastError);
			Assert.Equal("DBTest West", db.GetChildBUs(top)[0].Name.Trim());

			Assert.True(db.DeleteBU(child), db.LastError);
			Assert.Null(db.GetChildBUs(top));
			db.DeleteBU(top);
		}
	}
}
