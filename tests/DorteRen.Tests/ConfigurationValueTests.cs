using DorteRen.Database;
using Xunit;

namespace DorteRen.Tests
{
	/// <summary>DB-6: configuration values in MP_Configuration: first set adds, second set updates.</summary>
	[Collection("db")]
	public class ConfigurationValueTests
	{
		[Fact]
		public void SetsAndUpdatesConfigurationValue()
		{
			SingleDatabase db = Db.Open();
			db.Execute_Statement("DELETE FROM MP_Configuration WHERE Name = 'DBTest.Setting'");
			Assert.Null(db.GetConfigurationValue("DBTest.Setting"));

			Assert.True(db.SetConfigurationValue("DBTest.Setting", "it's one"), db.LastError);
			Assert.Equal("it's one", db.GetConfigurationValue("DBTest.Setting").TrimEnd());
			Assert.True(db.SetConfigurationValue("DBTest.Setting", "two"), db.LastError);
			Assert.Equal("two", db.GetConfigurationValue("DBTest.Setting").TrimEnd());
			db.Execute_Statement("DELETE FROM MP_Configuration WHERE Name = 'DBTest.Setting'");
		}
	}
}
