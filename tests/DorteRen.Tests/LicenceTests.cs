/*
 * Checks that licence queries refuse when there is no valid key, and each test first clears
 * MP_Activation. KeyCache stores a chosen inner cache in its private m_Cache field, which is read
 * through reflection. With no activation row that cache is CyviViaKeyCache; with a row it is
 * DorteRenKeyCache. In both cases every check refuses or returns zero. DorteRenKeyCache used
 * directly, the checks on SingleDatabase itself, and DoesKeyExistForProduct give the same answers.
 */
using System.Reflection;
using DorteRen.Database;
using DorteRen.Licensing;
using Xunit;

namespace DorteRen.Tests
{
	/// <summary>Every licence entry point refuses when no key exists.</summary>
	[Collection("db")]
	public class LicenceTests
	{
		private static SingleDatabase NoActivation()
		{
			SingleDatabase db = Db.Open();
			Assert.True(db.Execute_Statement("DELETE FROM MP_Activation"), db.LastError);
			return db;
		}

		private static void AssertRefuses(KeyCache kc)
		{
			Assert.False(kc.IsLicensed(1, PRODUCTNAMES.ERP, PRODUCTVERSION.v90));
			Assert.False(kc.IsLicensedLike(1, PRODUCTNAMES.ERP, PRODUCTVERSION.v90));
			Assert.False(kc.IsProductLicensed(PRODUCTNAMES.ERP));
			Assert.Equal(0, kc.GetCountForProduct(PRODUCTNAMES.ERP, PRODUCTVERSION.v90));
		}

		private static string Chosen(KeyCache kc)
		{
			// Depends on the private field name m_Cache. If it changes, GetField returns null and
			// this helper throws NullReferenceException.
			return typeof(KeyCache).GetField("m_Cache", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(kc).GetType().Name;
		}

		[Fact]
		public void KeyCacheWithoutActivationAsksTheLicenceManagerWhichRefuses()
		{
			KeyCache kc = new KeyCache(NoActivation());
			// With MP_Activation empty, the chosen inner cache is CyviViaKeyCache.
			Assert.Equal("CyviViaKeyCache", Chosen(kc));
			AssertRefuses(kc);
		}

		[Fact]
		public void DorteRenKeyCacheWithoutKeyFileRefuses()
		{
			DorteRenKeyCache kc = new DorteRenKeyCache(NoActivation());
			// Keys are refreshed explicitly before the checks, with no activation row to read.
			kc.RefreshKeys();
			Assert.False(kc.IsLicensed(1, PRODUCTNAMES.ERP, PRODUCTVERSION.v90));
			Assert.False(kc.IsProductLicensed(PRODUCTNAMES.ERP));
			Assert.Equal(0, kc.GetCountForProduct(PRODUCTNAMES.ERP, PRODUCTVERSION.v90));
		}

		[Fact]
		public void KeyFileThatDoesNotDecryptIsRefused()
		{
			SingleDatabase db = NoActivation();
			try
			{
				// The row is not a valid key file. Its mere presence switches the choice to
				// DorteRenKeyCache, which must still refuse.
				Assert.True(db.AddMPActivation("not a key file"), db.LastError);
				KeyCache kc = new KeyCache(db);
				Assert.Equal("DorteRenKeyCache", Chosen(kc));
				AssertRefuses(kc);
			}
			finally
			{
				// Runs even when an assertion fails, so later tests do not see the invalid
				// activation row.
				db.Execute_Statement("DELETE FROM MP_Activation");
			}
		}

		[Fact]
		public void SingleDatabaseLicenceChecksRefuse()
		{
			SingleDatabase db = NoActivation();
			Assert.False(db.IsLicensed(1, PRODUCTNAMES.ERP, PRODUCTVERSION.v90));
			Assert.False(db.IsLicensedLike(1, PRODUCTNAMES.ERP, PRODUCTVERSION.v90));
			Assert.Equal(0, db.GetLicenseCountForProduct(PRODUCTNAMES.ERP, PRODUCTVERSION.v90));
		}

		[Fact]
		public void NoKeyExistsForAnyProduct()
		{
			SingleDatabase db = NoActivation();
			Assert.False(db.DoesKeyExistForProduct("ERP"));
			// An unknown product name must also report no key.
			Assert.False(db.DoesKeyExistForProduct("NOSUCHPRODUCT"));
		}
	}
}
