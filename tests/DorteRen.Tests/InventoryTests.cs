/*
 * Registers the Computer object with ID and Device Name attributes, then takes a computer through
 * its life. It is created with InsertComputer and given a DeviceName, then holds an unmodeled
 * value. It is found by name, by a query filter, by Idn and by device GUID. Next it is put in a
 * group and a saved query is added. Finally it is deleted and no longer found by name.
 */
using System.Linq;
using DorteRen.Database;
using DorteRen.Utility;
using SolneNix.QuabeRex;
using Xunit;

namespace DorteRen.Tests
{
	/// <summary>Inventory metadata, and computers, queries and groups.</summary>
	[Collection("db")]
	public class InventoryTests
	{
		/// <summary>The Computer object with its "ID" and "Device Name" attributes, as the core's metadata names them
		/// (no parent table: Computer is the root table DeleteComputer starts from).</summary>
		private static SingleDatabase WithComputerMetadata()
		{
			SingleDatabase db = Db.Open();
			Assert.True(db.AddObject("Computer", "computer.bmp"), db.LastError);
			SingleObject so = new SingleObject();
			so.DB = db;
			Assert.True(db.AddAttribute(so.GetRelByBNF("Computer"), "ID", "INT", 4, "", "Computer", "Computer_Idn", -1, true, ""), db.LastError);
			Assert.True(db.AddAttribute(so.GetRelByBNF("Computer"), "Device Name", "VARCHAR", 255, "", "Computer", "DeviceName", -1, false, ""), db.LastError);
			return db;
		}

		private static int NewComputer(SingleDatabase db, string sName)
		{
			// An earlier computer with the same name is removed first, so the by-name lookups find
			// only this one.
			db.Execute_Param("DELETE FROM Computer WHERE DeviceName = ?", "DeviceName", sName);
			// The string passed is the device ID, "GUID-" plus the name, which the lookup by GUID
			// later uses.
			int idn = db.InsertComputer("GUID-" + sName);
			Assert.NotEqual(QuabeRex.NOT_EXIST, idn);
			// The Idn is an int joined into the SQL text, while the name is bound as a parameter.
			Assert.True(db.Execute_Param("UPDATE Computer SET DeviceName = ? WHERE Computer_Idn = " + idn, "DeviceName", sName), db.LastError);
			return idn;
		}

		[Fact]
		public void AddsMetadataAndStoresUnmodeledData()
		{
			SingleDatabase db = WithComputerMetadata();
			// The dotted path names a new object, DBTest Object, under Computer; the cache lookup
			// below requires that this call created it too.
			Assert.True(db.AddAttribute("Computer.DBTest Object.Colour", "VARCHAR", 32), db.LastError);
			CachedMetaData cache = new CachedMetaData(ref db);
			Assert.NotNull(cache.GetObject("Computer.DBTest Object"));
			SingleAttribute sa = cache.GetAttribute("Computer.DBTest Object.Colour");
			Assert.NotNull(sa);

			int idn = NewComputer(db, "DBTEST-META");
			Assert.True(db.InsertOrUpdateData(idn, sa, "red"), db.LastError);
			// The second call for the same computer and attribute replaces the value, so a single
			// row holding "blue" remains.
			Assert.True(db.InsertOrUpdateData(idn, sa, "blue"), db.LastError);
			Assert.Equal(new[] { "blue" }, db.Get_MultipleValues("SELECT DATASTRING FROM UNMODELEDDATA WHERE Computer_Idn = " + idn));
		}

		[Fact]
		public void FindsListsGroupsAndDeletesComputers()
		{
			SingleDatabase db = WithComputerMetadata();
			int idn = NewComputer(db, "DBTEST-PC");
			Assert.Equal(idn, db.GetComputerIdnByDeviceName("DBTEST-PC"));

			// The attribute name contains a space, so it is quoted in the filter; the literal uses
			// double quotes.
			ComputerList list = db.GetComputerListWhere(new[] { "Computer.ID", "Computer.Device Name" }, "Computer.\"Device Name\" = \"DBTEST-PC\"");
			Assert.Equal(new[] { idn }, list.Items.Cast<ComputerItem>().Select(c => c.ID).ToArray());
			ComputerItem item = (ComputerItem)db.GetComputerData(new[] { "Computer.ID", "Computer.Device Name" }, new[] { idn }).Items[0];
			Assert.Equal("DBTEST-PC", item.GetValue("Computer.Device Name"));
			// The overload taking strings looks the computer up by device ID and must resolve to
			// the same Idn.
			Assert.Equal(idn, ((ComputerItem)db.GetComputerData(new[] { "Computer.ID", "Computer.Device Name" }, new[] { "GUID-DBTEST-PC" }).Items[0]).ID);

			// The Idn in the group name keeps groups from different runs apart.
			int group = db.CreateDeviceGroup(null, "DBTest group " + idn, 0);
			Assert.NotEqual(QuabeRex.NOT_EXIST, group);
			Assert.True(db.AddDeviceToGroup(group, idn), db.LastError);

			const string SQL = "SELECT Computer_Idn FROM Computer WHERE DeviceName = 'DBTEST-PC'";
			Assert.NotEqual(QuabeRex.NOT_EXIST, db.AddQuery(true, 0, 0, "DBTest query", "", SQL));
			// The stored SQL must come back unchanged when fetched by name.
			Assert.Equal(SQL, db.GetQuerySQL(0, "DBTest query"));

			Assert.True(db.DeleteComputer(idn), db.LastError);
			// After deletion, the name lookup reports NOT_EXIST.
			Assert.Equal(QuabeRex.NOT_EXIST, db.GetComputerIdnByDeviceName("DBTEST-PC"));
		}
	}
}
