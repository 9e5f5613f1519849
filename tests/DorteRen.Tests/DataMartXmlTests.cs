/*
 * Writes a minimal schema file next to the test binaries and loads it through LDDataMartXML by
 * bare file name. It adds a table with one column and saves. A fresh instance then finds the table
 * under its display name and parent, fails to find it under another parent, and deletes it. A
 * second instance is opened on a file whose folder is then removed, and its Save must return
 * false.
 */
using System;
using System.IO;
using System.Xml;
using DorteRen.Database.DBSetup;
using Xunit;

namespace DorteRen.Tests
{
	/// <summary>A datamart file in the core folder: a table added and saved is found again after reloading.</summary>
	public class DataMartXmlTests
	{
		[Fact]
		public void AddedTableSurvivesSaveAndReload()
		{
			string name = "dbtest_datamart.xml";
			string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name);
			// Starting from an empty schema element makes the added table the only one in the
			// file.
			File.WriteAllText(path, "<schema>\r\n</schema>");

			LDDataMartXML dm = new LDDataMartXML(name);
			XmlElement table = dm.CreateTable("DBTestTable", "test", true, false, "DBTest Thing", "Computer", "Computer", 1, "", false);
			dm.AddColumn(ref table, "Colour", "Colour", "Varchar", 32, false, true);
			Assert.True(dm.Add(table));
			Assert.True(dm.Save());

			LDDataMartXML back = new LDDataMartXML(name);
			// The table is looked up by its display name and parent, not by its table name, which
			// is checked separately through the name attribute.
			XmlNode found = back.FindTable("DBTest Thing", "Computer");
			Assert.NotNull(found);
			Assert.Equal("DBTestTable", found.Attributes["name"].Value);
			Assert.Null(back.FindTable("DBTest Thing", "Other"));
			Assert.True(back.DeleteTable("DBTest Thing", "Computer"));
			File.Delete(path);

			// A save that cannot write its file says so.
			string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "dbtest_datamart");
			Directory.CreateDirectory(folder);
			File.WriteAllText(Path.Combine(folder, name), "<schema>\r\n</schema>");
			LDDataMartXML gone = new LDDataMartXML(Path.Combine(folder, name), true);
			// The folder is removed after loading, so the later Save has nowhere to write.
			Directory.Delete(folder, true);
			Assert.False(gone.Save());
		}
	}
}
