/*
 * Describes one report group: it copies id, owner and name from a custom group and adds a
 * read-only flag the caller chooses. Groups sort by name.
 */
using System;
using CyviVia.ManagementSuite.Data;

namespace CyviVia.ReportingServices
{
	public class ReportGroup : IComparable<ReportGroup>
	{
		private int _reportGroupIdn;
		private int _consoleUserIdn;
		private string _name;
		private bool _readOnly;

        public ReportGroup(ECustomGroup customGroup, bool readOnly)
        {
            ReportGroupIdn = customGroup.ID;
            // The owner is taken through OwnerIDAsInt, so it fits the int field.
            ConsoleUserIdn = customGroup.OwnerIDAsInt;
            Name = customGroup.Name;
            ReadOnly = readOnly;
        }

		public int ReportGroupIdn
		{
			get
			{
				return _reportGroupIdn;
			}
			set
			{
				_reportGroupIdn = value;
			}
		}

		public int ConsoleUserIdn
		{
			get
			{
				return _consoleUserIdn;
			}
			set
			{
				_consoleUserIdn = value;
			}
		}

		public string Name
		{
			get
			{
				return _name;
			}
			set
			{
				_name = value;
			}
		}

		public bool ReadOnly
		{
			get
			{
				return _readOnly;
			}
			set
			{
				_readOnly = value;
			}
		}

		/// <summary>
		/// Culture-sensitive order by name; a null Name on this group, or a null argument, throws.
		/// </summary>
		public int CompareTo(ReportGroup group)
		{
			return Name.CompareTo(group.Name);
		}
	}
}
