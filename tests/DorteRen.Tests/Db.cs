using DorteRen.Database;

namespace DorteRen.Tests
{
	/// <summary>The library's database class on the configured connection string (App.config "LDMS").</summary>
	public static class Db
	{
		public static SingleDatabase Open()
		{
			SingleDatabase db = new SingleDatabase(LDMS.ConnectionString);
			Xunit.Assert.True(db.IsConnected(), db.LastError);
			return db;
		}
	}
}
