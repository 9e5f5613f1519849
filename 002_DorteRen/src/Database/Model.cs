/*
 * Base class for database records that builds SQL fragments from its own properties by reflection.
 * A derived class marks properties with column attributes, and Init, Insert or Update collects
 * their names and current values into _columnsAndValues. The Get*Columns, Get*Params and GetValues
 * methods then read that list in the same order. _isAssetControl picks which attribute set and
 * table prefix apply, and both named-parameter and OleDb positional forms are produced.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using DorteRen.Database;

namespace DorteRen.Database
{
    public class Model
    {
        /// <summary>
        /// Stays null until Init, Insert or Update fills it, and the string-building methods read
        /// it without a null check.
        /// </summary>
        public List<KeyValuePair<string, object>> _columnsAndValues;
        public List<KeyValuePair<string, object>> _paramsAndValues;
        public bool _isAssetControl = false;

        public Model()
        {
        }

        public void Init()
        {
            _columnsAndValues = GetColumnsAndValues();
        }

        public List<KeyValuePair<string, object>> GetParamsAndValues()
        {
            List<KeyValuePair<string, object>> retList = new List<KeyValuePair<string, object>>();
            // Prefixes each column name with @, so a column Name with value 5 becomes the pair
            // (@Name, 5).
            _columnsAndValues.ForEach((x) => retList.Add(new KeyValuePair<string, object>("@" + x.Key, x.Value)));
            return retList;
        }

        public string[] GetColumns()
        {
            return _columnsAndValues.Select((x) => x.Key).ToArray();
        }

        public string GetInsertColumns()
        {
            return string.Join(", ", _columnsAndValues.Select((x) => x.Key));
        }

        public string GetInsertParams()
        {
            return string.Join(", ", _columnsAndValues.Select((x) => "@" + x.Key));
        }

        public string GetInsertParamsOleDB()
        {
            // OleDb takes positional ? markers, so the values from GetValues must stay in the same
            // order as these columns.
            return string.Join(", ", _columnsAndValues.Select((x) => "?"));
        }

        public object[] GetValues()
        {
            return _columnsAndValues.Select((x) =>
            {
                // A null value and DateTime.MinValue are both sent as null, so an unset DateTime
                // is stored as a database null; every other value passes through unchanged.
                return (x.Value == null || (x.Value is DateTime && (DateTime)x.Value == DateTime.MinValue)) ? null : x.Value;
            }).ToArray();
        }

        public void SetIdentityValue(int id)
        {
            IEnumerable<PropertyInfo> prop = GetType().GetProperties()
                 .Where(p => p.GetCustomAttributes(_isAssetControl ? typeof(AssetControlIdentityColumnAttribute) : typeof(ManagementSuiteIdentityColumnAttribute), true).Any());

            // Expects a property carrying the identity attribute for the current mode; if none
            // exists pinfo is null and the SetValue call throws.
            PropertyInfo pinfo = prop.FirstOrDefault();

            pinfo.SetValue(this, id);
        }

        public virtual void Update(int id)
        {
            _columnsAndValues = GetColumnsAndValues();
            _paramsAndValues = GetParamsAndValues();

            KeyValuePair<string, object> identityColumn = GetClassIdentityParamAndValue();

            // GetClassIdentityParamAndValue returns a default pair with a null key when no
            // identity property exists, so the identity parameter is added only when one is found.
            if (identityColumn.Key != null)
            {
                _paramsAndValues.Add(identityColumn);
            }
        }

        public virtual void Insert()
        {
            _columnsAndValues = GetColumnsAndValues();
            _paramsAndValues = GetParamsAndValues();
        }

        public string GetTablePrefix()
        {
            // A table named Asset becomes MP_AC_Asset in asset-control mode and MP_Asset
            // otherwise.
            return _isAssetControl ? "MP_AC_" : "MP_";
        }

        public string GetUpdateColumns()
        {
            return string.Join(", ", _columnsAndValues.Select((x) => x.Key + " = @" + x.Key));
        }

        public string GetUpdateColumnsOleDb()
        {
            return string.Join(", ", _columnsAndValues.Select((x) => x.Key + " = ?"));
        }

        public KeyValuePair<string, object> GetClassIdentityParamAndValue()
        {
            return GetType().GetProperties()
                .Where(p => p.GetCustomAttributes(_isAssetControl ? typeof(AssetControlIdentityColumnAttribute) : typeof(ManagementSuiteIdentityColumnAttribute), true).Any())
                .Select(x => new KeyValuePair<string, object>("@" + x.Name, x.GetValue(this)))
                .FirstOrDefault();
        }

        public List<KeyValuePair<string, object>> GetColumnsAndValues()
        {
            List<KeyValuePair<string, object>> retList = new List<KeyValuePair<string, object>>();
            // Platform-specific column properties are collected before those marked with the
            // general ColumnAttribute, which fixes the order of columns and values.
            GetColumnsAndValuesForType(_isAssetControl ? typeof(AssetControlColumnAttribute) : typeof(ManagementSuiteColumnAttribute), retList);
            GetColumnsAndValuesForType(typeof(ColumnAttribute), retList);

            return retList;
        }

        private void GetColumnsAndValuesForType(System.Type type, List<KeyValuePair<string, object>> list)
        {
            var columnObjects = GetType().GetProperties().Where(p => p.GetCustomAttributes(type, true).Any());

            list.AddRange(columnObjects.Select((f) => new KeyValuePair<string, object>(f.Name, GetType().GetProperty(f.Name).GetValue(this))).ToList());
        }
    }
}
