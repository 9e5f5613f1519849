using DorteRen.Database;
using SolneNix.QuabeRex;
using Xunit;

namespace DorteRen.Tests
{
	/// <summary>A console user added with a scope sees exactly that scope.</summary>
	[Collection("db")]
	public class ConsoleUserTests
	{
		[Fact]
		public void ConsoleUserGetsItsScope()
		{
			SingleDatabase db = Db.Open();
			Cleanup(db);
			// the user's lookup compares against the core's default all-machines scope, which the sample rows hold
			int scope = db.AddScope(false, "DBTest Scope", 1, "\"Computer\".\"Display Name\" LIKE 'DBTest%'", 0, 0, "test scope");
			Assert.NotEqual(QuabeRex.NOT_EXIST, scope);
			int user = db.AddConsoleUser(false, "DOM\\dbtestuser", 5, scope);
			Assert.True(user > 0, db.LastError);
			Assert.Equal(user, db.GetConsoleUserIdn("dbtestuser"));

			Scope[] scopes = db.GetScopesForUser("DOM\\dbtestuser");
			Assert.NotNull(scopes);
			Assert.Single(scopes);
			Assert.Equal(scope, scopes[0].ID);
			Cleanup(db);
		}

		private static void Cleanup(SingleDatabase db)
		{
			db.Execute_Statement("DELETE FROM ConsoleUserScope WHERE ConsoleUser_Idn IN (SELECT ConsoleUser_Idn FROM ConsoleUser WHERE UserName = 'DOM\\dbtestuser')");
			db.Execute_Statement("DELETE FROM ConsoleUser WHERE UserName = 'DOM\\dbtestuser'");
			db.Execute_Statement("DELETE FROM Scope WHERE Name = 'DBTest Scope'");
		}
	}
}
