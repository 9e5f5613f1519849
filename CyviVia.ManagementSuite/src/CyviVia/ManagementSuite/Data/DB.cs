/*
 * The core's folders and the row mapping of Exportables. LDMainPath is the suite's install folder
 * (appSetting "LDMainPath", else ManagementSuite/ beside the program), ending with a separator;
 * ldlogon is the share agents install from. An Exportable's columns are its [EColumn] fields and
 * properties plus the common columns its table has (Name, Guid, owner, last saved by/date, revision,
 * notes).
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.Reflection;
using CyviVia.ManagementSuite.Database;

namespace CyviVia.ManagementSuite.Data
{
    public static class DB
    {
        public static string LDMainPath
        {
            get
            {
                // The appSetting is read again on every access; nothing is cached.
                string path = ConfigurationManager.AppSettings["LDMainPath"];
                if (string.IsNullOrEmpty(path))
                    path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ManagementSuite");
                // Ensures a trailing separator so callers can append file names directly; a value
                // that already ends with one is left as it is.
                if (!path.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    path += Path.DirectorySeparatorChar;
                return path;
            }
        }

        public static string LDLogonPath
        {
            get { return Path.Combine(LDMainPath, "ldlogon"); }
        }

        /// <summary>The folder the suite's setup programs live in.</summary>
        public static string SetupPath
        {
            get { return Path.Combine(LDMainPath, "install"); }
        }

        internal static IEnumerable<MemberInfo> ColumnMembers(Type type)
        {
            // Walks from the most derived type up to, but not including, object. DeclaredOnly
            // lists each member only at the class that declares it, so members come derived-first,
            // and private base-class fields are found because each level is queried itself.
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (MemberInfo m in t.GetMembers(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // The attribute is checked with inherit false, so an overriding property
                    // counts only when it is marked itself.
                    if ((m is FieldInfo || m is PropertyInfo) && m.IsDefined(typeof(EColumnAttribute), false))
                        yield return m;
                }
            }
        }

        internal static Type MemberType(MemberInfo m)
        {
            return m is FieldInfo ? ((FieldInfo)m).FieldType : ((PropertyInfo)m).PropertyType;
        }

        internal static object GetMember(MemberInfo m, object obj)
        {
            object v = m is FieldInfo ? ((FieldInfo)m).GetValue(obj) : ((PropertyInfo)m).GetValue(obj, null);
            // Enums are passed to the database as their int value.
            if (v is Enum)
                v = Convert.ToInt32(v);
            // Null becomes DBNull.Value so that every member still supplies a parameter.
            return v ?? DBNull.Value;
        }

        internal static object ToType(object value, Type type)
        {
            // Null or DBNull gives the type's default: 0 for int, false for bool, and null for a
            // string or a Nullable.
            if (value == null || value is DBNull)
                return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
            Type t = Nullable.GetUnderlyingType(type) ?? type;
            if (t.IsEnum)
                return Enum.ToObject(t, Convert.ToInt32(value));
            // Booleans stored as numbers read 0 as false and any other number as true.
            if (t == typeof(bool) && !(value is bool))
                return Convert.ToInt32(value) != 0;
            // Binary column data is decoded as UTF-8, the reverse of SaveRow's encoding of text
            // into binary columns.
            if (t == typeof(string) && value is byte[])
                return System.Text.Encoding.UTF8.GetString((byte[])value);
            // Any other value goes through Convert.ChangeType, which throws when the value cannot
            // become the type.
            return Convert.ChangeType(value, t);
        }

        /// <summary>Fills an object's [EColumn] members (and an Exportable's common columns) from a row.</summary>
        public static void FillFromRow(object obj, DataRow row, DBLoadSaveLevel level)
        {
            DataColumnCollection cols = row.Table.Columns;
            foreach (MemberInfo m in ColumnMembers(obj.GetType()))
            {
                // A member whose column is absent from the row keeps its current value.
                if (!cols.Contains(m.Name))
                    continue;
                object v = ToType(row[m.Name], MemberType(m));
                if (m is FieldInfo) ((FieldInfo)m).SetValue(obj, v);
                else ((PropertyInfo)m).SetValue(obj, v, null);
            }
            Exportable e = obj as Exportable;
            if (e == null)
                return;
            // A missing or null ID column leaves the object's existing ID unchanged.
            if (cols.Contains(e.IDColumn) && !row.IsNull(e.IDColumn)) e.ID = Convert.ToInt32(row[e.IDColumn]);
            if (cols.Contains("Name")) e.Name = row.IsNull("Name") ? null : Convert.ToString(row["Name"]);
            if (cols.Contains("Guid")) e.Guid = row.IsNull("Guid") ? null : Convert.ToString(row["Guid"]);
            if (cols.Contains("ConsoleUser_Idn")) e.OwnerID = row.IsNull("ConsoleUser_Idn") ? (int?)null : Convert.ToInt32(row["ConsoleUser_Idn"]);
            if (cols.Contains("LastSavedBy")) e.LastSavedBy = row.IsNull("LastSavedBy") ? null : Convert.ToString(row["LastSavedBy"]);
            if (cols.Contains("Notes")) e.Notes = row.IsNull("Notes") ? null : Convert.ToString(row["Notes"]);
            // A null LastSavedDate likewise leaves the old value, while a null Revision reads as
            // 0.
            if (cols.Contains("LastSavedDate") && !row.IsNull("LastSavedDate")) e.LastSavedDate = Convert.ToDateTime(row["LastSavedDate"]);
            if (cols.Contains("Revision")) e.Revision = row.IsNull("Revision") ? 0 : Convert.ToInt32(row["Revision"]);
        }

        /// <summary>Inserts or updates the object's row; a new row gives the object its ID.</summary>
        internal static void SaveRow(Exportable e)
        {
            Database.Database db = DBCache.db;
            // The query matches no rows and fetches only the column schema, which tells which
            // common columns exist and which columns are binary.
            DataColumnCollection tableCols = db.ExecuteDataTableP("select * from " + e.TableName + " where 1 = 0").Columns;
            List<string> names = new List<string>();
            List<object> values = new List<object>();
            foreach (MemberInfo m in ColumnMembers(e.GetType()))
            {
                // A name seen earlier in the derived-first walk wins, and a base member with the
                // same name is skipped.
                if (names.Contains(m.Name)) continue;
                object v = GetMember(m, e);
                // Text kept in a binary column (as the settings XML is) is stored as UTF-8.
                if (v is string && tableCols.Contains(m.Name) && tableCols[m.Name].DataType == typeof(byte[]))
                    v = System.Text.Encoding.UTF8.GetBytes((string)v);
                names.Add(m.Name);
                values.Add(v);
            }
            // A common column is added only when the table has it and no [EColumn] member already
            // supplied that name.
            Action<string, object> common = (col, val) =>
            {
                if (tableCols.Contains(col) && !names.Contains(col)) { names.Add(col); values.Add(val ?? DBNull.Value); }
            };
            common("Name", e.Name);
            common("Guid", e.Guid);
            common("ConsoleUser_Idn", e.OwnerID);
            common("LastSavedBy", e.LastSavedBy);
            // Writes this machine's current local time; the object's own LastSavedDate is not
            // changed by the save.
            common("LastSavedDate", DateTime.Now);
            // The row gets Revision + 1 and the object is incremented after the write, so an
            // object at revision 4 writes 5 and then holds 5.
            common("Revision", e.Revision + 1);
            common("Notes", e.Notes);
            // Updates only when the ID is positive and its row still exists; otherwise it inserts,
            // so an object whose row was deleted is inserted again and gets a new ID.
            if (e.ID > 0 && db.ExecuteRowP("select " + e.IDColumn + " from " + e.TableName + " where " + e.IDColumn + " = ?", e.ID) != null)
            {
                List<string> sets = names.ConvertAll(n => n + " = ?");
                // The ID goes last to match the trailing "?" of the where clause.
                values.Add(e.ID);
                db.ExecuteNonQueryP("update " + e.TableName + " set " + string.Join(", ", sets) + " where " + e.IDColumn + " = ?", values.ToArray());
            }
            else
            {
                // The value returned by ExecuteInsert becomes the object's ID.
                e.ID = db.ExecuteInsert(e.TableName, names.ToArray(), values.ToArray());
            }
            e.Revision++;
        }
    }
}
