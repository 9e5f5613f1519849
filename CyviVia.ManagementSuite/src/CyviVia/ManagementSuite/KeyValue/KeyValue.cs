/*
 * The suite's key-value store: table KeyValue, one row per application name and key, holding an
 * int or a string; a string list (KeyType 3) keeps its items in KeyValueStringArray rows of the
 * key's KeyValue_Idn.
 */
using System;
using System.Data;
using CyviVia.DataServices;

namespace CyviVia.ManagementSuite.KeyValue
{
    public class KeyValue
    {
        private const int IntType = 1, StringType = 2, StringArrayType = 3;

        private static DataRow Row(IDatabase db, string app, string key)
        {
            return db.ExecuteRow("SELECT * FROM KeyValue WHERE ApplicationName = ? AND KeyName = ?", app, key);
        }

        private static void Set(IDatabase db, string app, string key, int type, int? intValue, string stringValue)
        {
            object iv = intValue.HasValue ? (object)intValue.Value : DBNull.Value;
            object sv = stringValue != null ? (object)stringValue : DBNull.Value;
            if (Row(db, app, key) != null)
                db.ExecuteNonQuery("UPDATE KeyValue SET KeyType = ?, IntValue = ?, StringValue = ?, TimeStamp = ? WHERE ApplicationName = ? AND KeyName = ?", type, iv, sv, DateTime.Now, app, key);
            else
                db.ExecuteNonQuery("INSERT INTO KeyValue(ApplicationName, KeyName, KeyType, IntValue, StringValue, TimeStamp) VALUES (?, ?, ?, ?, ?, ?)", app, key, type, iv, sv, DateTime.Now);
        }

        public string GetStringValue2(IDatabase db, string app, string key)
        {
            DataRow row = Row(db, app, key);
            return row == null || row.IsNull("StringValue") ? null : Convert.ToString(row["StringValue"]);
        }

        public void SetStringValue2(IDatabase db, string app, string key, string value)
        {
            Set(db, app, key, StringType, null, value);
        }

        /// <summary>The int value, 0 when the key does not exist.</summary>
        public int GetIntValue2(IDatabase db, string app, string key)
        {
            DataRow row = Row(db, app, key);
            return row == null || row.IsNull("IntValue") ? 0 : Convert.ToInt32(row["IntValue"]);
        }

        public void SetIntValue2(IDatabase db, string app, string key, int value)
        {
            Set(db, app, key, IntType, value, null);
        }

        private static int Idn(IDatabase db, string app, string key)
        {
            DataRow row = Row(db, app, key);
            return row == null ? 0 : Convert.ToInt32(row["KeyValue_Idn"]);
        }

        /// <summary>The string list, empty when the key does not exist.</summary>
        public string[] GetStringArrayValue2(IDatabase db, string app, string key)
        {
            int idn = Idn(db, app, key);
            if (idn == 0)
                return new string[0];
            DataTable t = db.ExecuteDataTable("SELECT StringValue FROM KeyValueStringArray WHERE KeyValue_Idn = ?", idn);
            string[] values = new string[t.Rows.Count];
            for (int i = 0; i < values.Length; i++)
                values[i] = Convert.ToString(t.Rows[i][0]);
            return values;
        }

        public void SetStringArrayValue2(IDatabase db, string app, string key, string[] values)
        {
            Set(db, app, key, StringArrayType, null, null);
            int idn = Idn(db, app, key);
            db.ExecuteNonQuery("DELETE FROM KeyValueStringArray WHERE KeyValue_Idn = ?", idn);
            foreach (string v in values ?? new string[0])
                db.ExecuteNonQuery("INSERT INTO KeyValueStringArray(KeyValue_Idn, StringValue) VALUES (?, ?)", idn, v);
        }

        /// <summary>Removes the given items from a string list; true when the key exists.</summary>
        public bool DeleteStringArrayValues2(IDatabase db, string app, string key, string[] values)
        {
            int idn = Idn(db, app, key);
            if (idn == 0)
                return false;
            foreach (string v in values ?? new string[0])
                db.ExecuteNonQuery("DELETE FROM KeyValueStringArray WHERE KeyValue_Idn = ? AND StringValue = ?", idn, v);
            return true;
        }

        public void DeleteValue2(IDatabase db, string app, string key)
        {
            int idn = Idn(db, app, key);
            if (idn != 0)
                db.ExecuteNonQuery("DELETE FROM KeyValueStringArray WHERE KeyValue_Idn = ?", idn);
            db.ExecuteNonQuery("DELETE FROM KeyValue WHERE ApplicationName = ? AND KeyName = ?", app, key);
        }
    }
}
