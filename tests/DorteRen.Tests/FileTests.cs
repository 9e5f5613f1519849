/*
 * Covers two file round trips. An MPQuery saved to a temp XML file is loaded into MP_Query twice;
 * both loads must yield the same Idn and keep the query text unchanged. An ISM scan text file is
 * parsed, saved as XML and restored with the same leaf count.
 */
using System.IO;
using DorteRen.Database;
using SolneNix.QuabeRex;
using Xunit;

namespace DorteRen.Tests
{
	/// <summary>A saved query file loads back into the database; loading it twice updates one record.</summary>
	[Collection("db")]
	public class FileTests
	{
		[Fact]
		public void SavedQueryLoadsIntoDatabaseOnce()
		{
			SingleDatabase db = Db.Open();
			db.Execute_Statement("DELETE FROM MP_Query WHERE Name = 'DBTest Query'");
			string file = Path.Combine(Path.GetTempPath(), "dbtest_query.xml");
			MPQuery q = new MPQuery { Name = "DBTest Query", QueryString = "\"Computer.Display Name\" Like \"abc\"" };
			Assert.True(q.Save(file));

			MPQuery first = MPQuery.Load(db, file);
			Assert.NotNull(first);
			Assert.NotEqual(QuabeRex.NOT_EXIST, first.Idn);
			MPQuery second = MPQuery.Load(db, file);
			// An equal Idn shows that the second load updated the existing record instead of
			// inserting another.
			Assert.Equal(first.Idn, second.Idn);
			Assert.Equal(q.QueryString, db.GetMPQuery("DBTest Query").QueryString);
			db.Execute_Statement("DELETE FROM MP_Query WHERE Name = 'DBTest Query'");
			File.Delete(file);
		}

		[Fact]
		public void ScanFileParsesSavesAndRestores()
		{
			string dir = Path.GetTempPath();
			string scan = Path.Combine(dir, "dbtest_scan.txt"), saved = Path.Combine(dir, "dbtest_scan.xml");
			// Scan lines read "part - part = value". The line between _BeginContents and
			// _EndContents is skipped, leaving two properties, each a leaf.
			File.WriteAllText(scan, "Network - TCPIP - Address = 10.0.0.5\n_BeginContents\nskipped\n_EndContents\nOS - Name = Linux\n");
			ISMScan s = new ISMScan();
			s.LoadFromFile(scan);
			Assert.Equal(2, s.Properties.Count);
			Assert.Equal(2, s.GetLeafs().Count);
			Assert.True(s.SaveToDisk(saved));

			ISMScan back = new ISMScan();
			// A new instance restored from the saved XML must rebuild the same two leaves.
			Assert.True(back.RestoreFromDisk(saved));
			Assert.Equal(2, back.GetLeafs().Count);
			File.Delete(scan); File.Delete(saved);
		}
	}
}
