using System;

namespace DorteRen.Database
{
	/// <summary>
	/// Attribute used to indentify classes and properties that are fetched directly from columns in a database, and also for their place columns in a view.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class ColumnAttribute : Attribute
	{
		public ColumnAttribute()
		{
		}
	}

	/// <summary>
	/// Attribute used to indentify classes and properties that are fetched directly from columns in a database, and also for their place columns in a view.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class AssetControlColumnAttribute : Attribute
	{
		public AssetControlColumnAttribute()
		{
		}
	}

	/// <summary>
	/// Attribute used to indentify classes and properties that are the unique identifiers in a table.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class ManagementSuiteIdentityColumnAttribute : Attribute
	{
		public ManagementSuiteIdentityColumnAttribute()
		{
		}
	}
	/// <summary>
	/// Attribute used to indentify classes and properties that are the unique identifiers in a table.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class AssetControlIdentityColumnAttribute : Attribute
	{
		public AssetControlIdentityColumnAttribute()
		{
		}
	}

	/// <summary>
	/// Attribute used to indentify classes and properties that are fetched directly from columns in a database.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class ManagementSuiteColumnAttribute : Attribute
	{
		public ManagementSuiteColumnAttribute()
		{
		}
	}
}
