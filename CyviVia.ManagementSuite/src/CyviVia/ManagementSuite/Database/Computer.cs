/*
 * One computer of the inventory with the columns a query returned for it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;

namespace CyviVia.ManagementSuite.Database
{
    public class Computer
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Only the listed columns are kept. A column missing from the row's table, or holding
        /// NULL, is stored as null.
        /// </summary>
        public Computer(DataRow row, ArrayList columns)
        {
            foreach (string c in columns)
                _values[c] = row.Table.Columns.Contains(c) && !row.IsNull(c) ? row[c] : null;
        }

        public object this[string column]
        {
            // An unknown column gives null instead of throwing.
            get { object v; return _values.TryGetValue(column, out v) ? v : null; }
        }

        /// <summary>
        /// A missing or NULL ID gives 0, since Convert.ToInt32 turns null into 0.
        /// </summary>
        public int ID { get { return Convert.ToInt32(this[Bnf.Computer.ID]); } }

        /// <summary>
        /// A missing DisplayName gives an empty string, since Convert.ToString returns "" for a
        /// null object.
        /// </summary>
        public string DisplayName { get { return Convert.ToString(this[Bnf.Computer.DisplayName]); } }
    }
}
