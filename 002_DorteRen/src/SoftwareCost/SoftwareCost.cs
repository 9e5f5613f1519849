/*
 * Software cost: what each product costs in each product group (custom groups of type PRODUCT
 * holding products), kept in MP_ProductCost, with the console's cost settings (currency and the
 * default days a licence may go unused) in the configuration table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using DorteRen.Database;
using SolneNix.QuabeRex;

namespace DorteRen.SoftwareCost
{
	public class SoftwareCostSettings
	{
		/// <summary>
		/// Starts as the currency symbol of the current culture at construction; GetConfiguration
		/// replaces it only when the stored value is not empty.
		/// </summary>
		public string CurrencySymbol = CultureInfo.CurrentCulture.NumberFormat.CurrencySymbol;
		/// <summary>
		/// Kept when the stored day count is missing or does not parse as an integer.
		/// </summary>
		public int DaysNotUsedLimit = 90;
	}

	/// <summary>
	/// A product's cost row in one group, keyed by ProductID and GroupID; GetProductCost fills it
	/// and SaveProductCost writes it back.
	/// </summary>
	public class ProductCost
	{
		public int ProductID;
		public int GroupID;
		public decimal Price;
		public int UseAlternativePrice;
		public decimal InternalCost;
		public int DaysNotUsedLimit;
		public int LeaseUnit;
		public int LeaseDuration;
	}

	public class Product
	{
		/// <summary>
		/// Must be set before GetProductCost runs; ProductGroup.GetAllProducts sets it to the
		/// group's own connection.
		/// </summary>
		internal SingleDatabase Db;
		public int ID;
		public string Title = "";
		public string Version = "";
		public string Publisher = "";

		/// <summary>The product's cost in a group; zeros when none is stored yet.</summary>
		public ProductCost GetProductCost(int iGroup)
		{
			ProductCost pc = new ProductCost();
			pc.ProductID = ID;
			pc.GroupID = iGroup;
			// Only the first matching row is read, and a failed query leaves every cost field at
			// zero, just like a missing row.
			DataTable dt = Db.Get_TableValues_Param("SELECT Price, UseAlternativePrice, InternalCost, DaysNotUsedLimit, LeaseUnit, LeaseDuration " +
				"FROM MP_ProductCost WHERE Product_Idn = ? AND CustomGroup_Idn = ?",
				new string[] { "Product_Idn", "CustomGroup_Idn" }, new object[] { ID, iGroup });
			if (dt != null && dt.Rows.Count > 0)
			{
				DataRow r = dt.Rows[0];
				pc.Price = Dec(r[0]);
				// Integer columns also go through Dec, so a null becomes 0; the cast then drops
				// any fraction toward zero, for example 2.7 becomes 2.
				pc.UseAlternativePrice = (int)Dec(r[1]);
				pc.InternalCost = Dec(r[2]);
				pc.DaysNotUsedLimit = (int)Dec(r[3]);
				pc.LeaseUnit = (int)Dec(r[4]);
				pc.LeaseDuration = (int)Dec(r[5]);
			}
			return pc;
		}

		internal static decimal Dec(object o)
		{
			// A null or DBNull gives 0; any other value goes to Convert.ToDecimal, which throws
			// when the value cannot be converted.
			return o == null || o == DBNull.Value ? 0 : Convert.ToDecimal(o);
		}
	}

	public class ProductGroup
	{
		internal SingleDatabase Db;
		public int ID;
		public string Name = "";

		public Product[] GetAllProducts()
		{
			// Membership comes from CustomGroupProduct rows of this group joined to Product,
			// sorted by title.
			DataTable dt = Db.Get_TableValues_Param("SELECT P.Product_Idn, P.Title, P.Version, P.Publisher FROM Product P, CustomGroupProduct G " +
				"WHERE G.Member_Idn = P.Product_Idn AND G.CustomGroup_Idn = ? ORDER BY P.Title",
				new string[] { "CustomGroup_Idn" }, new object[] { ID });
			List<Product> r = new List<Product>();
			if (dt != null)
				foreach (DataRow dr in dt.Rows)
				{
					Product p = new Product();
					p.Db = Db;
					p.ID = Convert.ToInt32(dr[0]);
					// A DBNull column gives an empty string through ToString.
					p.Title = dr[1].ToString();
					p.Version = dr[2].ToString();
					p.Publisher = dr[3].ToString();
					r.Add(p);
				}
			// A failed query gives an empty array, the same as a group without products.
			return r.ToArray();
		}

		public ProductGroup[] GetAllProductGroups()
		{
			return SoftwareCost.Groups(Db, ID);
		}

		/// <summary>The group's products (the report site's product picker lists them).</summary>
		public Product[] Products
		{
			// Each read runs the query again and builds new Product objects.
			get { return GetAllProducts(); }
		}
	}

	public class SoftwareCost
	{
		/// <summary>
		/// Keys of the configuration table that hold the cost settings.
		/// </summary>
		private const string CURRENCY = "ERP_SWCOST_CURRENCY";
		private const string UNUSEDDAYS = "ERP_SWCOST_UNUSEDDAYS";
		private SingleDatabase m_db;

		public SoftwareCost()
		{
			m_db = new SingleDatabase(LDMS.ConnectionString);
		}

		public SoftwareCost(string sConString)
		{
			m_db = new SingleDatabase(sConString);
		}

		/// <summary>The product group with this id; null when there is none.</summary>
		public ProductGroup GetProductGroup(int iID)
		{
			DataTable dt = m_db.Get_TableValues_Param("SELECT CustomGroup_Idn, Name FROM CustomGroup WHERE CustomGroup_Idn = ?",
				new string[] { "CustomGroup_Idn" }, new object[] { iID });
			// Null both when no group has this id and when the query fails.
			if (dt == null || dt.Rows.Count == 0) return null;
			ProductGroup g = new ProductGroup();
			g.Db = m_db;
			g.ID = Convert.ToInt32(dt.Rows[0][0]);
			g.Name = dt.Rows[0][1].ToString();
			return g;
		}

		/// <summary>The product groups below a group (0: the top-level ones).</summary>
		internal static ProductGroup[] Groups(SingleDatabase db, int iParent)
		{
			// COALESCE turns a null parent into 0, so passing 0 matches top-level groups; the Type
			// filter keeps only product groups.
			DataTable dt = db.Get_TableValues_Param("SELECT CustomGroup_Idn, Name FROM CustomGroup WHERE Type = ? AND COALESCE(ParentCustomGroup_Idn, 0) = ? ORDER BY Name",
				new string[] { "Type", "ParentCustomGroup_Idn" }, new object[] { (int)LDCUSTOMGROUPID.PRODUCT, iParent });
			List<ProductGroup> r = new List<ProductGroup>();
			if (dt != null)
				foreach (DataRow dr in dt.Rows)
				{
					ProductGroup g = new ProductGroup();
					g.Db = db;
					g.ID = Convert.ToInt32(dr[0]);
					g.Name = dr[1].ToString();
					r.Add(g);
				}
			return r.ToArray();
		}

		public ProductGroup[] GetAllProductGroups()
		{
			return Groups(m_db, 0);
		}

		public SoftwareCostSettings GetConfiguration()
		{
			SoftwareCostSettings s = new SoftwareCostSettings();
			string c = m_db.GetConfigurationValue(CURRENCY);
			if (!string.IsNullOrEmpty(c)) s.CurrencySymbol = c;
			int d;
			if (int.TryParse(m_db.GetConfigurationValue(UNUSEDDAYS), out d)) s.DaysNotUsedLimit = d;
			return s;
		}

		public bool SaveConfiguration(SoftwareCostSettings s)
		{
			// The && stops early: if the currency cannot be saved, the day limit is not written
			// and the result is false.
			return m_db.SetConfigurationValue(CURRENCY, s.CurrencySymbol)
				&& m_db.SetConfigurationValue(UNUSEDDAYS, s.DaysNotUsedLimit.ToString());
		}

		public string FormatMoneyToString(decimal d)
		{
			// Reads the configuration from the database on every call. The symbol always comes
			// first, with no space, so 1234.5 with "$" in an en-US culture gives "$1,234.50".
			return GetConfiguration().CurrencySymbol + d.ToString("N2", CultureInfo.CurrentCulture);
		}

		/// <summary>Stores a product's cost in its group.</summary>
		public bool SaveProductCost(ProductCost pc)
		{
			// A NOT_EXIST result from the add call ends the save with false.
			if (m_db.AddMPProductCost(pc.ProductID, pc.GroupID, pc.Price, pc.LeaseUnit, pc.LeaseDuration, pc.InternalCost,
				pc.DaysNotUsedLimit, pc.UseAlternativePrice) == QuabeRex.NOT_EXIST)
				return false;
			// The UPDATE then writes every field of the row keyed by product and group, and its
			// result is the method's result.
			return m_db.Execute_Param("UPDATE MP_ProductCost SET Price = ?, UseAlternativePrice = ?, InternalCost = ?, DaysNotUsedLimit = ?, " +
				"LeaseUnit = ?, LeaseDuration = ? WHERE Product_Idn = ? AND CustomGroup_Idn = ?",
				new string[] { "Price", "UseAlternativePrice", "InternalCost", "DaysNotUsedLimit", "LeaseUnit", "LeaseDuration", "Product_Idn", "CustomGroup_Idn" },
				new object[] { pc.Price, pc.UseAlternativePrice, pc.InternalCost, pc.DaysNotUsedLimit, pc.LeaseUnit, pc.LeaseDuration, pc.ProductID, pc.GroupID });
		}

		/// <summary>Writes a line to the add-on log.</summary>
		public void Log(string sMessage)
		{
			// Every line goes to the log with the same two labels and 0 as its third value.
			m_db.AddLog("ERP", "Software Cost", 0, sMessage);
		}
	}
}
