/*
 * Holds two tests on SingleDatabase. A configuration value is shown absent, then set twice: the
 * first call inserts and the second overwrites. A console extender entry is saved, read back by
 * its Idn field by field, and deleted. Stored values are compared after TrimEnd so trailing
 * padding from the column is ignored.
 */
using DorteRen.Database;
using Xunit;

namespace DorteRen.Tests
{
	/// <summary>Configuration values in MP_Configuration: first set adds, second set updates; console-extender entries.</summary>
	[Collection("db")]
	public class ConfigurationValueTests
	{
		[Fact]
		public void SetsAndUpdatesConfigurationValue()
		{
			SingleDatabase db = Db.Open();
			db.Execute_Statement("DELETE FROM MP_Configuration WHERE Name = 'DBTest.Setting'");
			Assert.Null(db.GetConfigurationValue("DBTest.Setting"));

			// The apostrophe in the value checks that quoting survives the write and the read
			// back.
			Assert.True(db.SetConfigurationValue("DBTest.Setting", "it's one"), db.LastError);
			Assert.Equal("it's one", db.GetConfigurationValue("DBTest.Setting").TrimEnd());
			// A second set on an existing name must update that row and return true.
			Assert.True(db.SetConfigurationValue("DBTest.Setting", "two"), db.LastError);
			Assert.Equal("two", db.GetConfigurationValue("DBTest.Setting").TrimEnd());
			db.Execute_Statement("DELETE FROM MP_Configuration WHERE Name = 'DBTest.Setting'");
		}

		[Fact]
		public void SavesAndReadsBackAConsoleExtenderEntry()
		{
			SingleDatabase db = Db.Open();
			ConsoleExtenderEntry entry = new ConsoleExtenderEntry { DisplayName = "DBTest ping", GroupName = "DBTest", Executable = "ping.exe", CmdLine = "-n 1 %DEVICE%" };
			// The next display order is taken before saving, and the stored entry must keep
			// exactly that value.
			entry.DisplayOrder = db.GetConsoleExtenderNextDisplayOrder();

			ConsoleExtenderEntry saved = db.AddConsoleExtenderEntry(entry);
			Assert.True(saved != null, db.LastError);
			ConsoleExtenderEntry read = db.GetConsoleExtenderEntry(saved.Idn);
			// Separator is never set on the entry and must come back as an empty string.
			Assert.Equal(new[] { "DBTest ping", "DBTest", "ping.exe", "-n 1 %DEVICE%", "" }, new[] { read.DisplayName, read.GroupName, read.Executable, read.CmdLine, read.Separator });
			Assert.Equal(entry.DisplayOrder, read.DisplayOrder);
			Assert.True(db.DeleteConsoleExtenderEntry(read), db.LastError);
		}
	}
}
