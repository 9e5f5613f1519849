using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Web.Script.Serialization;

namespace DorteRen.Database
{
    /// <summary>
    /// Static extension methods including serializing and deserializing JSON, 
    /// creating DataTables from interfaces, converting compatible property types
    /// to DataTable column types, etc.
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// Deserialize a JSON string into an object matching the given type.
        /// </summary>
        /// <typeparam name="T">Generic type.  For example, Foo.  Will be the type of the item returned.</typeparam>
        /// <param name="s">String containing JSON data, i.e. '{ "foo" : 2, "bar" : "hello" }'</param>
        /// <returns>Will be an instance of the give type with the values set from the JSON data.</returns>
        public static T FromJSON<T>(this string s)
        {
            if (string.IsNullOrEmpty(s))
                return default(T);

            try
            {
                JavaScriptSerializer jss = new JavaScriptSerializer();
                return jss.Deserialize<T>(s);
            }
            catch (Exception)
            {
                return default(T);
            }

        }

        /// <summary>
        /// Serialize given a generic enumerable object to JSON.
        /// </summary>
        /// <typeparam name="T">Generic type within the enumerable (can be anonymous type).</typeparam>
        /// <param name="enumeration">Enumeration to be serialized.</param>
        /// <returns>String containing serialized JSON of the form '[ { "foo" : 2, "bar" : "hello" }, { "foo" : 3, "bar" : "world" } ]'</returns>
        public static string ToJSON<T>(this IEnumerable<T> enumeration)
        {
            if (enumeration == null || enumeration.Count() == 0)
                return null;

            try
            {
                JavaScriptSerializer jss = new JavaScriptSerializer();
                return jss.Serialize(enumeration);
            }
            catch (Exception)
            {
                throw;
            }

        }

        /// <summary>
        /// Puts rows from a DataTable into a list of specified type.
        /// </summary>
        /// <typeparam name="T">Type parameter for the list.</typeparam>
        /// <param name="data">DataTable containing values to put into the list.</param>
        /// <returns>List containing the items in the DataTable.</returns>
        public static List<T> FromTable<T>(this DataTable data) where T : new()
        {
            List<T> retList = new List<T>();
            SetItemFromRow(retList, data);
            return retList;
        }

        /// <summary>
        /// Puts values from a given row into an object of specified type.
        /// </summary>
        /// <typeparam name="T">Type parameter of the object to return.  
        /// Can be anything but properties which match the names of columns won't be set.</typeparam>
        /// <param name="row">DataRow containing values.</param>
        /// <returns>An object of type T with a variety of properties set based on the columns and values in the DataRow.</returns>
        public static T FromRow<T>(this DataRow row) where T : new()
        {
            T retItem = new T();
            SetItemFromRow<T>(retItem, row);
            return retItem;
        }

        /// <summary>
        /// Creates a DataTable based on the public properties / values from each object in an enumeration.
        /// </summary>
        /// <typeparam name="T">Generic type of the objects in the enumeration.</typeparam>
        /// <param name="valuesToInsert">Objects from which to derive values for the DataTable.</param>
        /// <param name="tableName">Name of the DataTable.</param>
        /// <returns>DataTable containing values from each object in the given collection.</returns>
        public static DataTable CreateDataTableFor<T>(this IEnumerable<T> valuesToInsert, string tableName)
        {
            try
            {
                DataTable retTable = new DataTable(tableName);

                foreach (var prop in typeof(T).GetProperties())
                {
                    retTable.Columns.Add(prop.Name, Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType);
                }

                foreach (T o in valuesToInsert)
                {
                    DataRow row = retTable.NewRow();

                    foreach (var prop in typeof(T).GetProperties())
                    {
                        row[prop.Name] = o.GetType().GetProperty(prop.Name).GetValue(o, null) ?? DBNull.Value;
                    }

                    retTable.Rows.Add(row);
                }

                return retTable;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Populates the public properties of a given object based on DataRow column names that match
        /// property names.
        /// </summary>
        /// <typeparam name="T">Generic type of the item to be populated.</typeparam>
        /// <param name="item">Item to be populated.</param>
        /// <param name="row">DataRow containing values.  If a column name matches a property name, the value will be added.  Be careful 
        /// to ensure that properties match the types returned by the data row.
        /// </param>
        private static void SetItemFromRow<T>(T item, DataRow row) where T : new()
        {

            foreach (System.Data.DataColumn c in row.Table.Columns)
            {
                PropertyInfo pinfo = item.GetType().GetProperty(c.ColumnName);
                if (pinfo != null)
                {
                    if (row[c] != DBNull.Value)
                        pinfo.SetValue(item, row[c], null);
                }
            }
        }

        /// <summary>
        /// Populates a list of the given type of items based on the data in each row of the DataTable.
        /// Only column names which match public propert names are copied and no exceptions are thrown
        /// for mismatches.
        /// </summary>
        /// <typeparam name="T">Generic type for each item in the list.</typeparam>
        /// <param name="items">List of tiems to be populated.</param>
        /// <param name="data">DataTable containing values.</param>
        private static void SetItemFromRow<T>(List<T> items, DataTable data) where T : new()
        {
            foreach (System.Data.DataRow r in data.Rows)
            {
                T item = new T();
                foreach (System.Data.DataColumn c in data.Columns)
                {
                    System.Reflection.PropertyInfo pinfo = item.GetType().GetProperty(c.ColumnName);
                    if (pinfo != null)
                    {
                        if (r[c] != DBNull.Value)
                            pinfo.SetValue(item, r[c], null);
                    }
                }
                items.Add(item);
            }
        }

        /// <summary>
        /// Gets a dictionary mapping columns in a datatable to values they'll be set to to use with bulk copies.
        /// </summary>
        /// <param name="dataTable">DataTable containing columns.</param>
        /// <returns>Dictionary mapping columns in a dataTable to values they'll be set to to use with bulk copies.</returns>
        public static IDictionary<string, string> GetColumnMappings(this DataTable dataTable)
        {
            IDictionary<string, string> retVal = new Dictionary<string, string>();

            try
            {
                foreach (var column in dataTable.Columns)
                {
                    retVal.Add(column.ToString(), column.ToString());
                }
            }
            catch
            {
                throw;
            }

            return retVal;
        }
    }
}
