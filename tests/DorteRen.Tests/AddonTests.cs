/*
 * Runs one add-on rule through its lifecycle in MP_AddOn_Config. Leftover DBTest rows are deleted
 * first. The added rule is read back by name and checked for ID, Active and RunOrder. It is then
 * renamed, so the old name no longer resolves, and finally deleted and shown gone by an ID lookup.
 */
using DorteRen.Database;
using Xunit;

namespace DorteRen.Tests
{
	/// <summary>Add-on rules: add a rule, read it back by name, rename it, delete it.</summary>
	[Collection("db")]
	public class AddonTests
	{
		[Fact]
		public void AddsRenamesAndDeletesAddonRule()
		{
			AddonDatabase db = new AddonDatabase(LDMS.ConnectionString);
			Assert.True(db.IsConnected(), db.LastError);
			// Clearing earlier DBTest rows keeps the name lookups unambiguous when a previous run
			// failed midway.
			db.Execute_Statement("DELETE FROM MP_AddOn_Config WHERE Name LIKE 'DBTest%'");

			ADDON_CONFIG cfg = new ADDON_CONFIG { Name = "DBTest Rule", Type = 1, Active = true, RunOrder = 3, Config = "<x/>", Product = "", Description = "d" };
			int id = db.AddConfig(cfg);
			Assert.True(id > 0, db.LastError);
			ADDON_CONFIG back = db.GetConfig("DBTest Rule");
			Assert.NotNull(back);
			Assert.Equal(id, back.ID);
			Assert.True(back.Active);
			Assert.Equal(3, back.RunOrder);

			Assert.True(db.ChangeConfigName(id, "DBTest Renamed"), db.LastError);
			Assert.Null(db.GetConfig("DBTest Rule"));
			back = db.GetConfig("DBTest Renamed");
			Assert.True(db.DeleteConfig(back), db.LastError);
			Assert.Null(db.GetConfig(id));
		}
	}
}
